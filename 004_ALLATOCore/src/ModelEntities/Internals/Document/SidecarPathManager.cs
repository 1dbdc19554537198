/*
 * Builds sidecar file paths for imported files. Files from one source directory share a sidecar
 * directory as long as their names do not collide. A lock-guarded map from lower-cased source
 * directory to its current sidecar directory, and the names already placed there, keeps this
 * consistent across calls.
 */
using ALLATO.Common;
using ALLATO.FileSystem;
using ALLATO.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	public class SidecarPathManager
	{
		private class SidecarPathInfo
		{
			public readonly string SideCarDirectory;

			public readonly HashSet<string> FileNames = new HashSet<string>();

			public SidecarPathInfo(string sideCarDirectory)
			{
				SideCarDirectory = sideCarDirectory;
			}
		}

		private readonly Dictionary<string, SidecarPathInfo> mImagePathToSidecarPathInfo = new Dictionary<string, SidecarPathInfo>();

		/// <summary>
		/// Returns an empty string for blank input. A new sidecar directory is created when the
		/// source directory is first seen or the name is already taken. For example, importing
		/// a/x.jpg, a/y.jpg and then a/x.jpg again puts the first two together and the third in a
		/// fresh directory.
		/// </summary>
		public string CreateSidecarDirectoryForFile(string file, ICatalogDocument catalog, DateTime importTime)
		{
			if (string.IsNullOrWhiteSpace(file))
			{
				return string.Empty;
			}
			string sidecarDirectory = string.Empty;
			string originalsDirectory = CatalogFolderPaths.OriginalsDirectory(((IBriviVelDocument)catalog).FolderPath);
			string directoryName;
			string fileName;
			if (FileSystemUtilities.IsParentTo(originalsDirectory, file, false))
			{
				PathHelper.PathInfo pathInfo = PathHelper.SplitPath(file, true);
				PathHelper.PathInfo originalsPathInfo = PathHelper.SplitPath(originalsDirectory, false);
				sidecarDirectory = Path.Combine(pathInfo.Directories.Skip(originalsPathInfo.Directories.Length).ToArray());
			}
			// Lower-casing makes the map and the name sets case-insensitive, and the returned file
			// name comes out lower-cased too.
			file = Path.GetFullPath(file).ToLowerInvariant();
			directoryName = Path.GetDirectoryName(file);
			fileName = Path.GetFileName(file);
			lock (mImagePathToSidecarPathInfo)
			{
				if (!mImagePathToSidecarPathInfo.TryGetValue(directoryName, out var value) || value.FileNames.Contains(fileName))
				{
					value = new SidecarPathInfo(CatalogFileLocationsProvider.CreateSideCarDirectory(importTime, catalog));
					mImagePathToSidecarPathInfo[directoryName] = value;
				}
				value.FileNames.Add(fileName);
				sidecarDirectory = value.SideCarDirectory;
			}
			// The result uses forward slashes: the sidecar directory, then "/", then the file
			// name.
			return sidecarDirectory.Replace('\\', '/') + "/" + Path.GetFileName(file);
		}
	}
}
