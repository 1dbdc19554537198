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
