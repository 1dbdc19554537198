namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.Collections.Generic;
    using ALLATO.Core.Interfaces;
    using ALLATO.Core.ModelEntities.Internals.Collections;

    /// <summary>
    /// The persistence side of a document: images, collections and collection properties.
    /// </summary>
    public interface IPersistencyDocument : IPersistencyDataProvider, IImageCollectionPropertiesPersistence, IImageRelatedDataProvider
    {
        #region Public Methods and Operators

        /// <summary>
        /// Gets or creates an image based on the data and tries to create the thumbnail.
        /// </summary>
        /// <param name="data">The data.</param>
        IPersistencyImage GetOrCreateImage(ILoadImageSettings data);

        /// <summary>
        /// Looks up an already loaded image by its database id.
        /// </summary>
        IPersistencyImage GetImage(long databaseId);

        /// <summary>
        /// Returns whether the data was applied.
        /// </summary>
        bool SetDocumentPersistencyData(IPersistencyDocumentData data);

        IPersistencyDocumentData GetDocumentPersistencyData();

        /// <summary>
        /// Gets Collections that are marked for persistence,
        /// but not already in the DB (do not have a DB id).
        /// </summary>
        IEnumerable<ICollection> GetCollectionsToPersist();

        /// <summary>
        /// Checks if loaded collection can be inserted into this document/project as KID.
        /// </summary>
        /// <param name="collectionData">The collection.</param>
        bool CanInsertLoadedCollection<T>(IPersistencyCollectionData collectionData) where T : class, ICollection;

        /// <summary>
        /// Inserts the loaded collection to this document/project as KID and adds it to tree.
        /// </summary>
        /// <param name="collectionData">The collection.</param>
        T InsertLoadedCollection<T>(IPersistencyCollectionData collectionData) where T : class, ICollection;

        /// <summary>
        /// Saves the collection row alone; stacks must be saved apart.
        /// </summary>
        void InsertOrUpdateCollectionToDBWithoutInsertingStacks(ICollection argCollection);
        #endregion
    }
}
