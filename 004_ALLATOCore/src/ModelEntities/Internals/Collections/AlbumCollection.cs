using System;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// A standard album: its variants are added and removed by hand.
    /// </summary>
    internal class AlbumCollection : VariantBasedCollectionBase, IAlbumCollection
    {
        public AlbumCollection(string argName, IPersistentDocument argDocument, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter,
            IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null)
            : base(argName, argDocument, true, argInitialSearch, argInitialFilter, argStatsEngine, argUUID)
        {
        }

        /// <summary>
        /// Rebuilds a stored album with its stored name and UUID.
        /// </summary>
        internal AlbumCollection(IPersistencyCollectionData argCollectionData, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine)
            : this(argCollectionData.CollectionName, argDocument, null, null, argStatsEngine, argCollectionData.UUID)
        {
            SetCollectionPersistencyData(argCollectionData);
        }
    }
}
