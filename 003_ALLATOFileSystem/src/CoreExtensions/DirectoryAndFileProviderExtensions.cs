using System;

namespace ALLATO.FileSystem.CoreExtensions
{
	/// <summary>
	/// Short forms of the provider's lookups for callers that have no window to hand in.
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
	}
}
