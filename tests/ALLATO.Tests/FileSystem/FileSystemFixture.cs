using System;
using ALLATO.FileSystem;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	/// <summary>
	/// One file system for all these tests, as the program keeps one for its lifetime. It is not
	/// disposed: that ends the process-wide lock manager, which other tests in this process may
	/// still use. Notifications go to a window that the shell stand-in knows only by its handle.
	/// </summary>
	public sealed class FileSystemFixture
	{
		public const uint NotificationMessage = 0x8001;

		public IFileSystem FileSystem { get; } = FileSystemFactory.Create(new IntPtr(1), NotificationMessage);
	}

	// Run on their own: the file watcher's reports reach the file system through the thread pool,
	// which the other tests keep busy, and the notification test times them.
	[CollectionDefinition("FileSystem", DisableParallelization = true)]
	public class FileSystemCollection : ICollectionFixture<FileSystemFixture>
	{
	}
}
