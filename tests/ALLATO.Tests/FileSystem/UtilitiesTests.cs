/*
 * Checks the path helpers and the file-name validator against a real folder tree. Each test
 * instance gets its own temporary root holding a "sub" folder: the constructor creates it and
 * Dispose, which xUnit calls after the test, deletes it recursively.
 */
using System;
using System.IO;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Validators;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	public class UtilitiesTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID in "N" form (32 hex digits, no dashes) keeps repeated or parallel runs from
		/// sharing a root.
		/// </summary>
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "fs-util-" + Guid.NewGuid().ToString("N"));

		public UtilitiesTests() => Directory.CreateDirectory(Path.Combine(m_root, "sub"));

		public void Dispose() => Directory.Delete(m_root, true);

		[Fact]
		public void Path_helpers_and_file_name_validation()
		{
			string sub = Path.Combine(m_root, "sub");
			Assert.True(FileSystemUtilities.IsParentTo(m_root, sub, true));
			Assert.True(FileSystemUtilities.IsParentTo(m_root, Path.Combine(sub, "x"), false));
			// The third argument limits the check to direct children: sub\x is a grandchild of the
			// root, so it passes with false and fails with true.
			Assert.False(FileSystemUtilities.IsParentTo(m_root, Path.Combine(sub, "x"), true));
			Assert.False(FileSystemUtilities.IsParentTo(sub, m_root));
			// A trailing separator must not make two paths differ.
			Assert.True(FileSystemUtilities.ArePathsEqual(sub, sub + Path.DirectorySeparatorChar));
			Assert.Equal("sub", FileSystemUtilities.GetLastItemName(sub + Path.DirectorySeparatorChar));
			Assert.True(FileSystemUtilities.CanWriteToFolder(sub));
			// A folder that does not exist is expected to report as not writable rather than
			// throw.
			Assert.False(FileSystemUtilities.CanWriteToFolder(Path.Combine(m_root, "missing")));
			Assert.False(string.IsNullOrEmpty(FileSystemUtilities.GetDefaultNameForNewDirectory()));

			var validator = new FileNameValidator();
			Assert.True(validator.IsValid("photo 01.jpg"));
			// An embedded NUL character must be rejected.
			Assert.False(validator.IsValid("bad\0name.jpg"));
		}
	}
}
