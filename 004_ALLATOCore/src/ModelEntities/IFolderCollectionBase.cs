/*
 * A collection tied to a directory, which it exposes both as an IDirectoryInfo and as a
 * CrossPlatformPath. It also offers removing a path from its cache and a flag for fully populated
 * contents.
 */
using ALLATO.Framework.Collections;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities
{
	public interface IFolderCollectionBase : ILocationBasedCollection, ICollection
	{
		CrossPlatformPath ToCrossPlatformPath();
		// ReSharper disable once InconsistentNaming
		void RemoveFromCache(string argPath);

		IDirectoryInfo Folder
		{
			get;
		}

		bool ContentsFullyPopulated { get; }
	}
}
