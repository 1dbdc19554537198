/*
 * Takes locks on a temporary file through the shared file system and checks what HasPathAnyOfLocks
 * reports. Path locks are scoped: a Read lock on a file is not seen on its folder unless the Child
 * scope is asked for. Disposing the lock handle releases the lock. A Cover lock reads as
 * Compositing. Locks taken through an IFileInfo raise LockStateChanged, whose reports are gathered
 * in a BlockingCollection and awaited with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	[Collection("FileSystem")]
	public class LockTests : IDisposable
	{
		private readonly IFileSystem m_fileSystem;
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "fs-lock-" + Guid.NewGuid().ToString("N"));

		public LockTests(FileSystemFixture fixture)
		{
			m_fileSystem = fixture.FileSystem;
			Directory.CreateDirectory(Path.Combine(m_root, "sub"));
			File.WriteAllText(Path.Combine(m_root, "sub", "a.txt"), "a");
		}

		public void Dispose() => Directory.Delete(m_root, true);

		[Fact]
		public void Locks_paths_and_items()
		{
			string file = Path.Combine(m_root, "sub", "a.txt");
			string sub = Path.Combine(m_root, "sub");

			using (m_fileSystem.LockPaths(ItemLockType.Read, file))
			{
				Assert.True(m_fileSystem.HasPathAnyOfLocks(file, ItemLockType.Read));
				Assert.False(m_fileSystem.HasPathAnyOfLocks(file, ItemLockType.Write));
				Assert.False(m_fileSystem.HasPathAnyOfLocks(sub, ItemLockType.Read));
				// The folder holds no lock itself; the Child scope makes the query count the lock
				// on a file inside it.
				Assert.True(m_fileSystem.HasPathAnyOfLocks(sub, ItemLockType.Read, ItemLockScope.Child));
			}
			Assert.False(m_fileSystem.HasPathAnyOfLocks(file, ItemLockType.Read));

			// An import copy locks its destination as Cover: folders read that as the compositing
			// lock and leave the file out until the lock is gone.
			using (m_fileSystem.LockPaths(ItemLockType.Cover, file))
			{
				Assert.True(m_fileSystem.HasPathAnyOfLocks(file, ItemLockType.Compositing));
			}
			Assert.False(m_fileSystem.HasPathAnyOfLocks(file, ItemLockType.Compositing));

			IFileInfo item = m_fileSystem.GetFile(file, IntPtr.Zero);
			var changes = new BlockingCollection<ItemLockType>();
			// Each event adds its current lock, so the two takes below see the state after locking
			// and then after release.
			item.LockStateChanged += (sender, args) => changes.Add(args.CurrentLock);
			using (item.Lock(ItemLockType.Write))
			{
				// Locks taken through an item carry the User flag; listeners hear of them from
				// the lock manager's dispatcher.
				Assert.True(changes.TryTake(out ItemLockType current, 5000));
				Assert.Equal(ItemLockType.Write | ItemLockType.User, current);
				Assert.Equal(current, item.Locks);
				Assert.True(m_fileSystem.HasPathAnyOfLocks(file, ItemLockType.Write));
			}
			// Leaving the using block releases the lock, and the next event reports None.
			Assert.True(changes.TryTake(out ItemLockType released, 5000));
			Assert.Equal(ItemLockType.None, released);
		}
	}
}
