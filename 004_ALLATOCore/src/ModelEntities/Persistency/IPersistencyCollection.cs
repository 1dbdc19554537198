namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.Collections.Generic;
    using ALLATO.Core.Interfaces;
    using ALLATO.Core.ModelEntities.Internals;
    using GARTARO.ResharperAnnotations;

    /// <summary>
    /// Persistence view of one collection: its database id, sort, stacks and variant membership.
    /// </summary>
    public interface IPersistencyCollection
    {
        #region Public Properties

        SortedOrder SortedOrder { get; }
        bool SortAscending { get; }

        /// <summary>
        /// The project that holds this collection.
        /// </summary>
        IPersistencyCollection Project { get; }

        IPersistentDocument Document { get; }

        long DatabaseID { get; set; }

        IEnumerable<IPersistencyStack> Stacks { get; }

        /// <summary>
        /// When false, the collection is not written to the database.
        /// </summary>
        bool IsPersistable { get; }

        /// <summary>
        /// When false, stacks in this collection are not saved.
        /// </summary>
        bool ShouldPersistStacks { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Inserts the loaded image.
        /// </summary>
        /// <param name="argImage">The image.</param>
        /// <param name="argStackData">Stack data to specify that the image belongs to a stack.</param>
        /// <param name="argImageCollectionProperties">The image collection properties.</param>
        void InsertLoadedImage(IPersistencyImage argImage, IStackDatabaseData argStackData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties);

        /// <summary>
        /// Returns whether the data could be applied to the collection.
        /// </summary>
        bool SetCollectionPersistencyData(IPersistencyCollectionData argData);

        IPersistencyCollectionData GetCollectionPersistencyData();

        /// <summary>
        /// Checks if loaded collection can be inserted into this document/project asKID.
        /// </summary>
        /// <param name="collection">The collection.</param>
        bool CanInsertLoadedCollection(ICollection collection);

        /// <summary>
        /// Inserts the loaded collection to this document/project as KID and adds it to tree.
        /// </summary>
        /// <param name="collection">The collection.</param>
        bool InsertLoadedCollection(ICollection collection);

        /// <summary>
        /// Set while loading, so that loaded state is not taken for user changes.
        /// </summary>
        bool LoadedFromDatabase { get; set; }

        /// <summary>
        /// Database id of the primary variant.
        /// </summary>
        long PrimaryVariantDatabaseID { get; set; }

        /// <summary>
        /// Gets a value indicating whether loaded.
        /// </summary>
        bool Loaded { get; }

        bool IsDirty { get; }

        IEnumerable<long> VariantIds { get; }

        /// <summary>
        /// Replaces the variant ids from the loaded rows.
        /// </summary>
        void SetVariantIds(IList<IVariantSimplePersistencyData> argVariantDataList);

        #endregion
    }
}
