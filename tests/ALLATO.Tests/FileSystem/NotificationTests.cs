/*
 * Checks that a watched folder raises ContentChanged with Created for a new file once
 * notifications resume. The folder's files are listed once before the handler is attached. A file
 * is written while notifications are paused, and the test takes the first created name reported
 * and expects it to be new.txt.
 */
using System;
using System.IO;
using System.Threading;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	[Collection("FileSystem")]
	public class NotificationTests : IDisposable
	{
		private readonly IFileSystem m_fileSystem;
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "fs-watch-" + Guid.NewGuid().ToString("N"));

		public NotificationTests(FileSystemFixture fixture)
		{
			m_fileSystem = fixture.FileSystem;
			Directory.CreateDirectory(m_root);
		}

		public void Dispose() => Directory.Delete(m_root, true);

		[Fact]
		public void Reports_a_file_created_in_a_watched_folder_unless_paused()
		{
			IDirectoryInfo dir = m_fileSystem.GetDir(m_root, IntPtr.Zero);
			// The listing's result is discarded; the call only comes before the subscription.
			dir.GetFiles(IntPtr.Zero, false);

			var added = new BlockingCollectionOfNames();
			dir.ContentChanged += (sender, args) =>
			{
				if (args.Operation == FileSystemInfoOperationType.Created)
					added.Add(args.AffectedItem.DisplayName);
			};

			m_fileSystem.PauseAllNotifications();
			File.WriteAllText(Path.Combine(m_root, "while-paused.txt"), "x");
			// Mono's file watcher may report a change a while after it happened: give it time to
			// arrive while still paused.
			Thread.Sleep(3000);
			m_fileSystem.ResumeAllNotifications();

			File.WriteAllText(Path.Combine(m_root, "new.txt"), "x");
			// The wait is up to ten seconds, and a missing report gives null, which fails the
			// comparison.
			Assert.Equal("new.txt", added.Take(10000));
		}

		private class BlockingCollectionOfNames
		{
			private readonly System.Collections.Concurrent.BlockingCollection<string> m_names = new System.Collections.Concurrent.BlockingCollection<string>();
			public void Add(string name) => m_names.Add(name);
			/// <summary>
			/// Returns null when no name arrives within the timeout, given in milliseconds, so the
			/// assertion fails instead of blocking.
			/// </summary>
			public string Take(int timeout) => m_names.TryTake(out string name, timeout) ? name : null;
		}
	}
}
