/*
 * Watches a folder tree for directory creations and renames and forwards the full paths to
 * callbacks given at construction. The watcher raises events from construction, but the handlers
 * are attached only by StartObservingChanges, so nothing reaches the callbacks before that call.
 * With a null root path no watcher exists and every method does nothing. Dispose releases the
 * watcher.
 */
using System;
using System.IO;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	internal class SessionFoldersManager : IDisposable
	{
		private readonly FileSystemWatcher m_fileSystemWatcher;

		private readonly Action<string> m_handleOnFolderCreated;

		private readonly Action<string, string> m_handleOnFolderRenamed;

		internal SessionFoldersManager(string argRootFolderPath, Action<string> argHandleOnFolderCreated, Action<string, string> argHandleOnFolderRenamed)
		{
			m_handleOnFolderCreated = argHandleOnFolderCreated;
			m_handleOnFolderRenamed = argHandleOnFolderRenamed;
			if (argRootFolderPath != null)
			{
				// Only directory-name changes are watched, including all subfolders.
				m_fileSystemWatcher = new FileSystemWatcher(argRootFolderPath)
				{
					NotifyFilter = NotifyFilters.DirectoryName,
					IncludeSubdirectories = true,
					EnableRaisingEvents = true
				};
			}
		}

		/// <summary>
		/// Each call attaches the handlers again, so a second call delivers every event twice.
		/// Callbacks run on the watcher's thread-pool threads.
		/// </summary>
		internal void StartObservingChanges()
		{
			if (m_fileSystemWatcher != null)
			{
				m_fileSystemWatcher.Created += OnCreated;
				m_fileSystemWatcher.Renamed += OnRename;
			}
		}

		private void OnCreated(object argSender, FileSystemEventArgs argFileSystemEventArgs)
		{
			string fullPath = argFileSystemEventArgs.FullPath;
			if (fullPath != null)
			{
				m_handleOnFolderCreated(fullPath);
			}
		}

		private void OnRename(object argSender, RenamedEventArgs argRenamedEventArgs)
		{
			string oldFullPath = argRenamedEventArgs.OldFullPath;
			string fullPath = argRenamedEventArgs.FullPath;
			// The rename callback runs only when both the old and new paths are present.
			if (oldFullPath != null && fullPath != null)
			{
				m_handleOnFolderRenamed(oldFullPath, fullPath);
			}
		}

		public void Dispose()
		{
			m_fileSystemWatcher?.Dispose();
		}
	}
}
