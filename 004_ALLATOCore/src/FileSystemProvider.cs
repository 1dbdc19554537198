/*
 * A static holder for the file system and a FileInfoProvider built over it. Both stay null until
 * Initialize runs, and each later call replaces both.
 */
using System;
using ALLATO.FileSystem;

namespace ALLATO.Core
{
	public static class FileSystemProvider
	{
		public static IFileSystem FileSystem { get; private set; }

		internal static IFileInfoProvider FileInfoProvider { get; private set; }

		public static void Initialize(IntPtr argWindowHandle, UInt32 argWindowMessageForNotifications)
		{
			FileSystem = FileSystemFactory.Create(argWindowHandle, argWindowMessageForNotifications);
			FileInfoProvider = new FileInfoProvider(FileSystem);
		}
	}
}
