/*
 * Builds a small folder tree under a GUID-named temporary root and checks browsing through the
 * shared file system. It covers listing subfolders and files, file size and modified time, and
 * creating a new folder that appears after a content refresh. It also covers special folders and
 * whether two lookups of one file act as one key in a HashSet. The tree is created in the
 * constructor and deleted in Dispose, and xUnit builds a new instance for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALLATO.FileSystem;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	[Collection("FileSystem")]
	public class BrowseTests : IDisposable
	{
		private readonly IFileSystem m_fileSystem;
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "fs-browse-" + Guid.NewGuid().ToString("N"));

		public BrowseTests(FileSystemFixture fixture)
		{
			m_fileSystem = fixture.FileSystem;
			Directory.CreateDirectory(Path.Combine(m_root, "a", "inner"));
			Directory.CreateDirectory(Path.Combine(m_root, "b"));
			File.WriteAllBytes(Path.Combine(m_root, "a", "one.txt"), new byte[] { 1, 2, 3 });
			// The fixed modification time gives DateModified a known value to compare against.
			File.SetLastWriteTime(Path.Combine(m_root, "a", "one.txt"), new DateTime(2020, 5, 6, 7, 8, 9));
		}

		public void Dispose() => Directory.Delete(m_root, true);

		[Fact]
		public void Browses_a_folder_tree()
		{
			Assert.NotNull(m_fileSystem.RootDirectory);
			IDirectoryInfo dir = m_fileSystem.GetDir(m_root, IntPtr.Zero);
			Assert.NotNull(dir);
			// The names are sorted before comparing, so the order of the listing does not matter.
			Assert.Equal(new[] { "a", "b" }, dir.GetDirectories(IntPtr.Zero, false).Select(d => d.DisplayName).OrderBy(n => n));

			IDirectoryInfo a = m_fileSystem.GetDir(Path.Combine(m_root, "a"), IntPtr.Zero);
			IFileInfo file = a.GetFiles(IntPtr.Zero, false).Single();
			Assert.Equal("one.txt", file.FileName);
			Assert.Equal(3, file.Length);
			Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), file.DateModified);
			Assert.Equal(3, m_fileSystem.GetFile(Path.Combine(m_root, "a", "one.txt"), IntPtr.Zero).Length);

			IDirectoryInfo created = dir.CreateNewDirectory(IntPtr.Zero);
			Assert.NotNull(created);
			Assert.True(Directory.Exists(created.FileSystemPath));
			// The refresh is awaited for up to five seconds; the count of three is then a and b
			// plus the newly created folder.
			dir.RequestContentRefresh(IntPtr.Zero, CancellationToken.None, true, true).WaitOne(5000);
			Assert.Equal(3, dir.GetDirectories(IntPtr.Zero, true).Count());

			Assert.NotNull(m_fileSystem.GetSpecialDirectory(Environment.SpecialFolder.MyComputer, IntPtr.Zero));
			Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
				m_fileSystem.GetSpecialDirectory(Environment.SpecialFolder.MyDocuments, IntPtr.Zero).FileSystemPath);
		}

		[Fact]
		public void Items_for_the_same_file_are_one_key_in_a_set()
		{
			string path = Path.Combine(m_root, "a", "one.txt");
			var files = new HashSet<IFileInfo> { m_fileSystem.GetFile(path, IntPtr.Zero) };
			// A second lookup returns a separate object, so it is found only if the two compare
			// equal with matching hash codes.
			Assert.Contains(m_fileSystem.GetFile(path, IntPtr.Zero), files);
		}
	}
}
