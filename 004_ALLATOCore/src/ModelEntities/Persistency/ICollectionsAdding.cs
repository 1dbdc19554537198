using System;
using ALLATO.ModelEntities;
using ALLATO.Core.Interfaces;
using ALLATO.Core;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Internal sink instance for asynchronous collection loading, and document loads.
    /// </summary>
    internal interface ICollectionsAdding
    {
        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        void Dispose();

        /// <param name="collectionData">Object holding the datafields</param>
        void AddCollectionToModel(DatabaseCollectionData collectionData);

        /// <summary>
        /// Initializes this adding utility.
        /// </summary>
        /// <param name="sink">The sink.</param>
        /// <param name="documentData">The document data.</param>
        void Setup(IDocumentPersistencyCollectionLoadingInternalSink sink, IPersistencyDocumentData documentData);

        /// <summary>
        /// Completes this collection - invoked after all collections are finished loaded
        /// </summary>
        void CompleteAddingCollections();
    }
}
