using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Provider able to handle catalog collection properties and access.
    /// </summary>
    internal interface ICatalogFolderCollectionPropertiesProvider: IImageRelatedDataProvider
    {

        /// <summary>
        /// Receive notification of image properties that should be cached, required by both catalog and sessions.
        /// If the properties are valid only catalog folder collections are updating the cache.
        /// </summary>
        /// <param name="argImage">Image that was updated</param>
        /// <param name="argImageCollectionProperties">Properties of the image for this collection</param>
        void CacheProperties(IPersistencyImage argImage, ImageCollectionProperties argImageCollectionProperties);

        /// <summary>
        /// Clears from cache the properties of the given image.
        /// </summary>
        /// <param name="argImage">Image to clean</param>
        void ClearCache(IInternalImage argImage);
    }
}
