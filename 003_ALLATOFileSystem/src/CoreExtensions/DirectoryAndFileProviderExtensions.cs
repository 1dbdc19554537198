using System;
using System.IO;

namespace ALLATO.FileSystem.CoreExtensions
{
	/// <summary>
	/// Short forms of the provider's lookups for callers that have no window to hand in, and path
	/// helpers as extensions of path strings.
	/// </summary>
	public static class DirectoryAndFileProviderExtensions
	{
		/// <summary>
		/// The file at the absolute file system path, or null.
		/// </summary>
		public static IFileInfo GetFile(this IDirectoryAndFileProvider argProvider, string argPath)
		{
			return argProvider.GetFile(argPath, IntPtr.Zero);
		}

		/// <summary>
		/// The directory at the absolute file system path. With mustExist false a directory that
		/// does not exist is given too; a path naming a file gives null, or throws with
		/// throwIfNotDirectory; an empty path gives null with allowEmpty and throws otherwise.
		/// </summary>
		public static IDirectoryInfo GetDir(this IDirectoryAndFileProvider argProvider, string path, bool mustExist, bool throwIfNotDirectory, bool allowEmpty)
		{
			if (string.IsNullOrEmpty(path))
			{
				if (allowEmpty)
					return null;
				throw new ArgumentException("No directory path given.", nameof(path));
			}

			if (System.IO.File.Exists(path))
			{
				if (throwIfNotDirectory)
					throw new ArgumentException("The path names a file, not a directory: " + path, nameof(path));
				return null;
			}

			return argProvider.GetDir(path, IntPtr.Zero, true, false, mustExist);
		}

		public static bool ArePathsEqual(this string argPath1, string argPath2)
		{
			return FileSystemUtilities.ArePathsEqual(argPath1, argPath2);
		}

		/// <summary>
		/// The path of argPath relative to argRelativeTo, e.g. "/a/b/c" relative to the directory
		/// "/a" is "b/c". The flags tell whether each path is a directory (a file's own name is not
		/// part of the base).
		/// </summary>
		public static string GetRelativePath(this string argPath, bool argPathIsDirectory, string argRelativeTo, bool argRelativeToIsDirectory)
		{
			string basePath = Path.GetFullPath(argRelativeTo);
			if (argRelativeToIsDirectory)
				basePath = basePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

			string targetPath = Path.GetFullPath(argPath);
			if (argPathIsDirectory)
				targetPath = targetPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

			Uri relative = new Uri(basePath).MakeRelativeUri(new Uri(targetPath));
			return Uri.UnescapeDataString(relative.ToString())
				.Replace('/', Path.DirectorySeparatorChar)
				.TrimEnd(Path.DirectorySeparatorChar);
		}
	}
}
