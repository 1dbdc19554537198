/*
 * Provides an image collection properties persistence whose save and delete calls accept any
 * properties and do nothing.
 */
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal class NoOpImageCollectionPropertiesPersistence : IImageCollectionPropertiesPersistence
	{
		public void SaveImageCollectionProperties(ImageCollectionProperties argProperties)
		{
		}

		public void DeleteImageCollectionProperties(ImageCollectionProperties argProperties)
		{
		}
	}
}
