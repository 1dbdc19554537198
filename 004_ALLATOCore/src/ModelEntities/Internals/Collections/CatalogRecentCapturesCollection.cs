/*
 * Holds the catalog's recent captures: a fixed-name container that accepts only
 * CapturedAlbumCollection children and leaves ordering, capping and totals to
 * CatalogRecentCollectionBase.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class CatalogRecentCapturesCollection : CatalogRecentCollectionBase, ICatalogRecentCapturesCollection
    {
        #region c-stors

        public CatalogRecentCapturesCollection(BriviVelDocument argDocument, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine) : 
            base(argDocument, I18N.CATALOG_COLLECTION_RECENT_CAPTURES, argInitialSearch, argInitialFilter, argStatsEngine)
        { }

        /// <summary>
        /// This constructor restores a saved collection: it builds with null search and filter
        /// criteria, then applies the persisted data.
        /// </summary>
        public CatalogRecentCapturesCollection(IPersistencyCollectionData argData, BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine) : this(argDocument, null, null, argStatsEngine)
        {
            SetCollectionPersistencyData(argData);
        }

        #endregion

        public ICollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
        {
            // Only one recent capture per catalog
            if (argExactClone)
            {
                return null;
            }
            // This is a virtual collection
            return new VirtualFolderCollection((IPersistentDocument)argDestinationDocument, Name, SearchCriteria, FiltersCriteria, ((BriviVelDocument)argDestinationDocument).SearchEngine);
        }

        /// <summary>
        /// The public type-based check always refuses, while the protected overload below is the
        /// one the base class uses to accept captured albums.
        /// </summary>
        public override bool CanContainCollection(System.Type argCollectionType)
        {
            // real temporary collections cannot be added
            return false;
        }

        protected override bool CanContainCollection(Collection collection)
        {
            return (collection is CapturedAlbumCollection);
        }

        protected override bool CanAlignImagesTrashedState(IInternalImage argImg)
        {
            // Cannot align captured images on the fly to new images added => could trigger endless loops...
            return false;
        }
    }
}
