/*
 * Wraps another provider and keeps each image's collection properties in a concurrent dictionary,
 * fetching from the wrapped provider only on a miss. Stack lookups yield nothing, and clearing an
 * image removes its entry and deletes the stored properties.
 */
using System.Collections.Concurrent;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal class FolderCollectionImageRelatedDataProvider : ICatalogFolderCollectionPropertiesProvider, IImageRelatedDataProvider
	{
		private readonly IImageRelatedDataProvider m_provider;
		private readonly Persistency.IImageCollectionPropertiesPersistence m_persistence;
		/// <summary>
		/// Keyed by image alone; the collection argument is not part of the key.
		/// </summary>
		private readonly ConcurrentDictionary<IPersistencyImage, ImageCollectionProperties> m_propertiesMap;

		public FolderCollectionImageRelatedDataProvider(IImageRelatedDataProvider argProvider, Persistency.IImageCollectionPropertiesPersistence argPersistence)
		{
			m_propertiesMap = new ConcurrentDictionary<IPersistencyImage, ImageCollectionProperties>();
			m_provider = argProvider;
			m_persistence = argPersistence;
		}

		/// <inheritdoc />
		public IStackDatabaseData FetchDatabaseStackForImage ( IPersistencyImage argImage, ICollection argCollection )
		{
			// there is no stack related to the image for a folder collection, currently,...
			return null;
		}

		/// <inheritdoc />
		public ImageCollectionProperties GetImageCollectionProperties(IPersistencyImage argImage, ICollection collection)
		{
			ImageCollectionProperties retValue;
			// On a miss the wrapped provider is asked once and its result stored for later calls.
			if (m_propertiesMap.TryGetValue(argImage, out retValue))
				return retValue;
			var imageCollectionProperties = m_provider.GetImageCollectionProperties(argImage, collection);
			m_propertiesMap[argImage] = imageCollectionProperties;
			return imageCollectionProperties;
		}

		public void CacheProperties(IPersistencyImage argImage, ImageCollectionProperties argImageCollectionProperties)
		{
			// Overwrites any properties already cached for the image.
			m_propertiesMap[argImage] = argImageCollectionProperties;
		}
		
		/// <inheritdoc />
		public void ClearCache ( IInternalImage argImage )
		{
			ImageCollectionProperties imageCollectionProperties;
			// With no entry the out value stays default, and that value is passed to
			// DeleteImageCollectionProperties.
			m_propertiesMap.TryRemove((IPersistencyImage)argImage, out imageCollectionProperties);
			
			m_persistence.DeleteImageCollectionProperties(imageCollectionProperties);
		}
	}
}
