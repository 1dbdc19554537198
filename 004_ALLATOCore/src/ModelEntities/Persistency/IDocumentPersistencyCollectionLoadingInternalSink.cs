using System.Collections.Generic;
using ALLATO.Core.ModelEntities.Internals;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Internal sink for collection loading and its notifications.
    /// </summary>
    internal interface IDocumentPersistencyCollectionLoadingInternalSink
    {
        /// <summary>
        /// Logs an error that was encountered.
        /// </summary>
        /// <param name="error">The error.</param>
        void LogError(string error);

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        IPersistentDocument Document { get; }

        /// <summary>
        /// Gets the name of the entity.
        /// </summary>
        /// <param name="collectionEnt">The entitty.</param>
        /// <returns>name of the entitity</returns>
        string GetEntityName(long collectionEnt);

        /// <summary>
        /// Notifies that collections were all loaded from database
        /// </summary>
        void CollectionsLoadedFromDatabase();

        /// <summary>
        /// Notify the given collection was loadedto model.
        /// </summary>
        /// <param name="collection">Collection that was loaded</param>
        /// <param name="selected">True if it was a selected collection</param>
        /// <param name="selectionAttributes">Selection attributes of the collection</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        void NotifyCollectionLoadedFromDatabase(ICollection collection, bool selected, string selectionAttributes, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Makes the primary selection.
        /// </summary>
        /// <param name="primaryCollectionToSelect">The primary collection to select.</param>
        void MakePrimarySelection(ICollection primaryCollectionToSelect);
    }
}
