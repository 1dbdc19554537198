using System;
using ALLATO.FileSystem;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	/// <summary>
	/// One file system for all these tests, as the program keeps one for its lifetime: disposing
	/// one ends the process-wide lock manager. Notifications go to a window that the shell
	/// stand-in knows only by its handle.
	/// </summary>
	public sealed class FileSystemFixture : IDisposable
	{
		public const uint NotificationMessage = 0x8001;

		public IFileSystem FileSystem { get; } = FileSystemFactory.Create(new IntPtr(1), NotificationMessage);

		public void Dispose() => FileSystem.Dispose();
	}

	[CollectionDefinition("FileSystem")]
	public class FileSystemCollection : ICollectionFixture<FileSystemFixture>
	{
	}
}
