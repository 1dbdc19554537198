/*
 * A catalog folder collection that adds subfolder queries, a user-added flag, and methods that
 * remove or add images tied to subfolders.
 */
using System.Collections.Immutable;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities
{
	public interface ICatalogReferenceFolderCollection : ICatalogFolderCollection
	{
		bool ShouldShowContentsOfSubfolders { get; }
		bool AddedByUser { get; }

		void RemoveImagesOriginatingFromSubfolders();

		bool HasSubFolders();
		void AddImagesFromChildren();
	}
}
