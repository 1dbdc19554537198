/*
 * Album of captured images, built either from search and filter criteria or from persisted
 * collection data. MakeCloneForAnotherCatalog builds a new album in the destination document with
 * the same search and filter criteria, no add-to collection, and the destination's own search
 * engine.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal sealed class CapturedAlbumCollection : RecentAlbumBase, ICapturedCollection
	{
		public CapturedAlbumCollection(BriviVelDocument argDocument, IRecentCollection argAddToCollection,
			ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine) :
			base( argDocument, argAddToCollection, argInitialSearch, argInitialFilter, argStatsEngine)
		{
		}

		public CapturedAlbumCollection(IPersistencyCollectionData argData, BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine) :
			base( argData, argDocument, argStatsEngine)
		{
		}

		/// <summary>
		/// The destination must be a BriviVelDocument; the cast throws otherwise.
		/// </summary>
		public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
		{
			return new CapturedAlbumCollection((BriviVelDocument)argDestinationDocument, null, this.SearchCriteria, this.FiltersCriteria, ((BriviVelDocument)argDestinationDocument).SearchEngine);
		}
	}
}
