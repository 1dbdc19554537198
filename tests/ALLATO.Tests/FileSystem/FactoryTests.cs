using System;
using System.IO;
using ALLATO.FileSystem;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	[Collection("FileSystem")]
	public class FactoryTests
	{
		[Fact]
		public void Creates_the_file_system_without_notifications()
		{
			// Not disposed: that would end the process-wide lock manager the other tests share.
			IFileSystem fileSystem = FileSystemFactory.CreateWithoutNotifications();

			Assert.True(fileSystem.RootDirectory.IsRoot);
			Assert.NotNull(fileSystem.GetDir(Path.GetTempPath(), IntPtr.Zero));
		}
	}
}
