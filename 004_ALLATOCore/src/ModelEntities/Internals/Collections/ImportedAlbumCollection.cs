/*
 * Provides an album collection for imported items on top of RecentAlbumBase. One constructor
 * builds it from live search and filter criteria, and the other restores it from persisted
 * collection data. MakeCloneForAnotherCatalog copies it into another document, either as another
 * ImportedAlbumCollection or as a plain AlbumCollection.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class ImportedAlbumCollection : RecentAlbumBase, IImportedCollection
    {
        #region Constructor
        public ImportedAlbumCollection(BriviVelDocument argDocument, IRecentCollection argAddToCollection, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine)
            : base(argDocument, argAddToCollection, argInitialSearch, argInitialFilter, argStatsEngine)
        {
        }

        public ImportedAlbumCollection(
            IPersistencyCollectionData argData,
            BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine)
            : base(argData, argDocument, argStatsEngine)
        {
        }
        #endregion
        /// <summary>
        /// argDestinationDocument must be a BriviVelDocument, otherwise the casts below throw
        /// InvalidCastException.
        /// </summary>
        public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument,
            bool argExactClone = false)
        {
            // An exact clone keeps the imported-album type and passes null for the collection to
            // add to; it copies the current search and filter criteria and uses the destination
            // document's search engine.
            if (argExactClone)
            {
                return new ImportedAlbumCollection((BriviVelDocument)argDestinationDocument, null, SearchCriteria,
                    FiltersCriteria, ((BriviVelDocument)argDestinationDocument).SearchEngine);
            }

            // Clone collection properties
            var newCollection = new AlbumCollection(Name, (BriviVelDocument)argDestinationDocument,
                SearchCriteria, FiltersCriteria, ((BriviVelDocument)argDestinationDocument).SearchEngine);
            // Only this non-exact branch carries the Name across, and it changes the type to
            // AlbumCollection.
            return newCollection;
        }
    }
}
