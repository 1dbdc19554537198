/*
 * A catalog folder collection that carries a database ID for its folder location, loads all of its
 * images, and changes its path while reporting collections it cannot resolve.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities
{
	public interface ICatalogFolderCollection : ILocationBasedCollection, ICatalogCollection
	{
		void LoadAllImagesInCollection();

		// ReSharper disable once InconsistentNaming
		long FolderLocationDatabaseID { get; }

		/// <summary>
		/// quickCheck defaults to true; the out list names the collections that would block the
		/// change.
		/// </summary>
		bool CanPartialChangePathTo(string absoluteFileSystemPath,
									out IList<ICatalogReferenceFolderCollection> unresolvableCollections,
									bool quickCheck = true);
		void PartialChangePathTo(string absoluteFileSystemPath,
								out IList<ICatalogReferenceFolderCollection> unresolvedCollections);
	}
}
