/*
 * A catalog collection that can test whether it is the parent of a given album collection.
 */
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities
{
	public interface ICatalogProjectCollection : ICatalogCollection
	{
		bool IsParentOf(IAlbumCollection argAlbumInQuestion);
	}
}
