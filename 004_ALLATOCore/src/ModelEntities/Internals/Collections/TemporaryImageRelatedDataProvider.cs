/*
 * Supplies per-image collection data for temporary collections: storage has no stack for them, and
 * property changes are handed to a no-op persistence.
 */
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

internal class TemporaryImageRelatedDataProvider : IImageRelatedDataProvider
{
	public IStackDatabaseData FetchDatabaseStackForImage(IPersistencyImage argImage, ICollection argCollection)
	{
		return null;
	}

	public ImageCollectionProperties GetImageCollectionProperties(IPersistencyImage argImage, ICollection collection)
	{
		return new ImageCollectionProperties(collection, (IImage)argImage, new NoOpImageCollectionPropertiesPersistence());
	}
}
