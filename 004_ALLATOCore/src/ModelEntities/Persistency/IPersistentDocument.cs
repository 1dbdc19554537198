namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.Collections.Generic;
    using ALLATO.Core.Sync.Interfaces;
    using ALLATO.ModelEntities;
    using GARTARO.ResharperAnnotations;
    using ALLATO.Core.ModelEntities.Internals;

    /// <summary>
    /// A document that can be saved, with its collection tree and stack listeners.
    /// </summary>
    public interface IPersistentDocument : IBriviVelDocument, IPersistencyDocument
    {
        #region Public Properties

        ICollection RootCollection { get; }

        void AddCollections(IEnumerable<IPersistencyCollection> argCollections);

        void RemoveCollections(IEnumerable<IPersistencyCollection> argCollections);

        bool IsLoadedFromDatabase { get; set; }

        bool SelectionHasBeenMade { get; }
        #endregion

        /// <summary>
        /// Ids of the images that belong to the project.
        /// </summary>
        IList<long> GetImagesIdsForProjectCollection(long argProjectId);

        /// <summary>
        /// See if a stack should persist and add a listener for value changed
        /// </summary>
        /// <param name="argStack">The stack.</param>
        void OnStackAdded(IPersistencyStack argStack);

        /// <summary>
        /// Removes the listener from value changed for a stack
        /// </summary>
        /// <param name="argStack">The stack.</param>
        void OnStackRemoved(IPersistencyStack argStack);

        /// <summary>
        /// Stores the link without blocking the caller.
        /// </summary>
        void PersistVariantLinkAsync(IVariantInCollectionLink argVariantLink);

        /// <summary>
        /// Deletes the link without blocking the caller.
        /// </summary>
        void DeleteVariantLinkAsync(IVariantInCollectionLink argVariantLink);

        /// <summary>
        /// Puts the image into the collection, with optional stack and properties.
        /// </summary>
        void InsertLoadedImageIntoCollection(ICollection argCollectionToAddImageTo, IPersistencyImage argImage, IStackDatabaseData argStack,
            ImageCollectionProperties argImageCollectionProperties)  ;

        void GetSearchStatsAsync(ICollection argCollection);
    }
}
