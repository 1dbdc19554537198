/*
 * Wraps Windows shell operations for an explorer-style file system layer: resolving the desktop
 * root and special folders to ShellDirectory objects, running delete, move, rename and copy
 * through a shell file operation, creating directories and loading item icons. The four file
 * operations share ArgsToFOF, which folds their boolean options into one FOF flag set that always
 * includes FOF_MULTIDESTFILES. Change notifications go through an optional
 * ShellNotificationsManager that exists only when a window handle was supplied, so every
 * notification member tolerates its absence. Icons come from a per-instance
 * ShellFileSystemIconCache that GetIcon fills on demand. Dispose releases only the notifications
 * manager.
 */
using System;
using System.Drawing;
using ALLATO.FileSystem.ShellWrappers.Internals;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;
using ALLATO.Framework;
using Microsoft.Win32;
using System.Security;
using GARTARO.ResharperAnnotations;

namespace ALLATO.FileSystem.ShellWrappers
{
	/// <summary>
	/// Wrapper for some file system operations and constants
	/// related to file system points.
	/// </summary>
	internal class ShellFileSystem
	{
		/// <summary>
		/// Shared by all instances and filled lazily by NewDirectoryDefaultName; null means the
		/// name has not been resolved yet.
		/// </summary>
		private static string mNewDirectoryDefaultName = null;
		/// <summary>
		/// Serialises the lazy resolution so the registry lookup runs only while the cached name is
		/// still null.
		/// </summary>
		private static object mNewDirectoryDefaultNameLock = new object();

		/// <summary>
		/// Stays null when the constructor gets a zero window handle; PauseAll, ResumeAll,
		/// RegisterForNotifications and UnregisterNotifications all check for that.
		/// </summary>
		[CanBeNull]
		private ShellNotificationsManager m_notificationsManager;
		[NotNull]
		private readonly ShellFileSystemIconCache m_iconCache;

		#region File system constants

		/// <summary>
		/// The parsing name of the pseudo-directory for Computer.
		/// </summary>
		public const string ComputerParsingName = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
		/// <summary>
		/// The parsing name of the pseudo-directory for Network Neighborhood.
		/// </summary>
		public const string NetworksParsingName = "::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";
		/// <summary>
		/// THe parsing name of the pseudo-diretory for libraries.
		/// </summary>
		public const string LibrariesParsingName = "::{031E4825-7B94-4DC3-B131-E946B44C8DD5}";

		#endregion

		internal ShellFileSystem(IntPtr notificationsWindowHwnd, uint notificationMessage)
		{
			// With a zero handle no manager is created, so registrations return null and
			// unregistering returns false.
			if (notificationsWindowHwnd != IntPtr.Zero)
				m_notificationsManager = new ShellNotificationsManager(notificationsWindowHwnd, notificationMessage);

			m_iconCache = new ShellFileSystemIconCache();
		}

		/// <summary>
		/// The icon cache is not touched here; only the notifications manager is released.
		/// </summary>
		internal void Dispose()
		{
			m_notificationsManager?.Dispose();
		}

		/// <summary>
		/// Pauses receiving notifications for all directories that are registered.
		/// </summary>
		public void PauseAll()
		{
			m_notificationsManager?.PauseAll();
		}

		/// <summary>
		/// Resumes receiving notifications.
		/// </summary>
		public void ResumeAll()
		{
			m_notificationsManager?.ResumeAll();
		}

		/// <summary>
		/// Fetches the Desktop special folder as the top of the namespace; failure is logged with a
		/// debug failure, unlike GetSpecialDirectory which returns null without logging.
		/// </summary>
		internal ShellDirectory GetRootDirectory()
		{
			Pidl rootPidl;
			if (Shell32Dll.SHGetSpecialFolderLocation(SpecialFolderType.Desktop, out rootPidl))
				return new ShellDirectory(rootPidl);

			FileSystemLog.LogLineAndDebugFail("Critical Error: Unable to retrieve desktop directory...");
			return null;
		}

		internal ShellDirectory GetSpecialDirectory(SpecialFolderType specialFolder)
		{
			Pidl pidl;
			if (Shell32Dll.SHGetSpecialFolderLocation(specialFolder, out pidl))
				return new ShellDirectory(pidl);

			return null;
		}

		/// <summary>
		/// Passes an empty destinations array, and argDeleteToSystemRecycleBin becomes
		/// FOF_ALLOWUNDO, the flag that lets the shell send deleted items to the Recycle Bin.
		/// hasAnyOperationAborted is filled by the shell call.
		/// </summary>
		internal ShellFileSystemOperationResult Delete(string[] items, bool forceProgressHide,
							bool simpleProgressOnly, bool forceNoErrorUI,
							bool forceNoConfirmation, bool forceNoMkDirConfirm,
							bool autoRenameOnConflicts, bool argDeleteToSystemRecycleBin,
							string customProgressWindowTitle, IntPtr hwnd,
							out bool hasAnyOperationAborted)
		{
			ShellEnumsAndConstants.FOF flags = ArgsToFOF(forceProgressHide, simpleProgressOnly, forceNoErrorUI, forceNoConfirmation,
														 forceNoMkDirConfirm, autoRenameOnConflicts, argDeleteToSystemRecycleBin);

			return Shell32Dll.SHFileOperationPub(items, new string[0],
						ShellEnumsAndConstants.FO.FO_DELETE, flags, hwnd,
						out hasAnyOperationAborted, customProgressWindowTitle);
		}

		/// <summary>
		/// Move, Rename and Copy share one shape and always pass false for the Recycle Bin option.
		/// Because the flags carry FOF_MULTIDESTFILES, destinations is read as one entry per source
		/// item rather than a single target folder.
		/// </summary>
		internal ShellFileSystemOperationResult Move(string[] items, string[] destinations,
									bool forceProgressHide, bool simpleProgressOnly,
									bool forceNoErrorUI, bool forceNoConfirmation,
									bool forceNoMkDirConfirm,
									bool autoRenameOnConflicts, string customProgressWindowTitle, IntPtr hwnd,
									out bool hasAnyOperationAborted)
		{
			ShellEnumsAndConstants.FOF flags = ArgsToFOF(forceProgressHide, simpleProgressOnly, forceNoErrorUI, forceNoConfirmation,
														 forceNoMkDirConfirm, autoRenameOnConflicts, false);

			return Shell32Dll.SHFileOperationPub(items, destinations,
						ShellEnumsAndConstants.FO.FO_MOVE, flags, hwnd,
						out hasAnyOperationAborted,
						customProgressWindowTitle);
		}

		/// <summary>
		/// Same flag handling as Move; only the operation code differs.
		/// </summary>
		internal ShellFileSystemOperationResult Rename(string[] items, string[] destinations,
									bool forceProgressHide, bool simpleProgressOnly,
									bool forceNoErrorUI, bool forceNoConfirmation,
									bool forceNoMkDirConfirm,
									bool autoRenameOnConflicts, string customProgressWindowTitle, IntPtr hwnd,
									out bool hasAnyOperationAborted)
		{
			ShellEnumsAndConstants.FOF flags = ArgsToFOF(forceProgressHide, simpleProgressOnly, forceNoErrorUI, forceNoConfirmation,
														 forceNoMkDirConfirm, autoRenameOnConflicts, false);

			return Shell32Dll.SHFileOperationPub(items, destinations,
						ShellEnumsAndConstants.FO.FO_RENAME, flags, hwnd,
						out hasAnyOperationAborted,
						customProgressWindowTitle);
		}

		/// <summary>
		/// Same flag handling as Move, with the copy operation code.
		/// </summary>
		internal ShellFileSystemOperationResult Copy(string[] items, string[] destinations,
									bool forceProgressHide, bool simpleProgressOnly,
									bool forceNoErrorUI, bool forceNoConfirmation,
									bool forceNoMkDirConfirm,
									bool autoRenameOnConflicts, string customProgressWindowTitle, IntPtr hwnd,
									out bool hasAnyOperationAborted)
		{
			ShellEnumsAndConstants.FOF flags = ArgsToFOF(forceProgressHide, simpleProgressOnly, forceNoErrorUI, forceNoConfirmation,
														 forceNoMkDirConfirm, autoRenameOnConflicts, false);

			return Shell32Dll.SHFileOperationPub(items, destinations,
						ShellEnumsAndConstants.FO.FO_COPY, flags, hwnd,
						out hasAnyOperationAborted, customProgressWindowTitle);
		}

		/// <summary>
		/// Each true argument adds one flag to the FOF_MULTIDESTFILES base. Example: only
		/// forceNoConfirmation and autoRenameOnConflicts set gives FOF_MULTIDESTFILES |
		/// FOF_NOCONFIRMATION | FOF_RENAMEONCOLLISION.
		/// </summary>
		private ShellEnumsAndConstants.FOF ArgsToFOF(
								bool forceProgressHide, bool simpleProgressOnly,
								bool forceNoErrorUI, bool forceNoConfirmation,
								bool forceNoMkDirConfirm, bool autoRenameOnConflicts, bool argDeleteToSystemRecycleBin)
		{
			ShellEnumsAndConstants.FOF flags = ShellEnumsAndConstants.FOF.FOF_MULTIDESTFILES;

			if (forceProgressHide)
				flags |= ShellEnumsAndConstants.FOF.FOF_SILENT;
			if (simpleProgressOnly)
				flags |= ShellEnumsAndConstants.FOF.FOF_SIMPLEPROGRESS;
			if (forceNoErrorUI)
				flags |= ShellEnumsAndConstants.FOF.FOF_NOERRORUI;
			if (forceNoConfirmation)
				flags |= ShellEnumsAndConstants.FOF.FOF_NOCONFIRMATION;
			if (forceNoMkDirConfirm)
				flags |= ShellEnumsAndConstants.FOF.FOF_NOCONFIRMMKDIR;
			if (autoRenameOnConflicts)
				flags |= ShellEnumsAndConstants.FOF.FOF_RENAMEONCOLLISION;
			if (argDeleteToSystemRecycleBin)
				flags |= ShellEnumsAndConstants.FOF.FOF_ALLOWUNDO;

			return flags;
		}

		/// <summary>
		/// Static and independent of any instance state; itemAlreadyExists is reported by the shell
		/// wrapper so callers can tell an existing directory from another failure.
		/// </summary>
		internal static bool CreateDirectory(string fullFileSystemPath, IntPtr hwnd, out bool itemAlreadyExists)
		{
			return Shell32Dll.SHCreateDirectoryPub(fullFileSystemPath, hwnd, out itemAlreadyExists);
		}

		/// <summary>
		/// Signature of the callbacks handed to RegisterForNotifications; the drive letter array
		/// carries drives whose free space changed.
		/// </summary>
		public delegate void NotificationsCallbackHandler(SHCNE notificationType,
				ShellItemUnknown item1, ShellItemUnknown item2,
				char[] freeSpaceChangedDriveLetters, DateTime originalMessageTime);

		/// <summary>
		/// Returns the manager's registration object, which must be handed back to
		/// UnregisterNotifications, or null when no manager exists.
		/// </summary>
		internal object RegisterForNotifications(ShellDirectory item, SHCNE filters, ShellNotificationsManager.RecursiveMode recursiveMode,
												 NotificationsCallbackHandler callback)
		{
			return m_notificationsManager?.RegisterShellNotifications(item, filters, recursiveMode, callback);
		}

		internal bool UnregisterNotifications(object registrationID)
		{
			return m_notificationsManager != null && m_notificationsManager.UnregisterShellNotifications(registrationID);
		}

		/// <summary>
		/// Looks in the cache first and loads from the shell only on a miss, then stores both sizes
		/// so later calls for either size hit the cache.
		/// </summary>
		internal Bitmap GetIcon(ShellItemIconIdentifier identifier, bool bigIcon, bool cachedOnly)
		{
			if (identifier == null)
				throw new ArgumentNullException("identifier");

			Bitmap result = m_iconCache.GetIcon(identifier, bigIcon);
			// With cachedOnly the cache result is returned even when it is null, so the shell is
			// never queried.
			if (cachedOnly || result != null)
				return result;

			Bitmap smallIcon = null;
			Bitmap bigIconBmp = null;

			switch (identifier.Type)
			{
				case ShellItemIconIdentifier.IconType.System:
					// A system identifier is unusable without the small image list handle.
					if (identifier.ListHwndSmall == IntPtr.Zero)
					{
						FileSystemLog.LogLineAndDebugFail("WARNING: Invalid icon identifier, can't load icon");
						return null;
					}
					smallIcon = Shell32Dll.ImageList_GetIconPub(identifier.ListHwndSmall, identifier.IndexSmall, SHImageDrawingType.ILD_TRANSPARENT);
					// big icon is not necessary, because system ones are cached and hence quick to retrieve, also require for extra complicated (maybe long) processing
					break;
				case ShellItemIconIdentifier.IconType.Custom:
					// A custom identifier needs a file path to extract the icon from.
					if (string.IsNullOrWhiteSpace(identifier.Path))
					{
						FileSystemLog.LogLineAndDebugFail("WARNING: Invalid icon identifier, can't load icon");
						return null;
					}
					// Extraction can produce both sizes at once; either output may stay null.
					Shell32Dll.SHDefExtractIconPub(identifier.Path, identifier.IndexSmall, IExtractIconInputFlags.GIL_FORSHELL, out bigIconBmp, out smallIcon);
					break;
				default:
					FileSystemLog.LogLineAndDebugFail("WARNING: Invalid icon identifier, unknown type");
					return null;
			}

			// Nothing is cached when no bitmap was produced, so a later call tries the shell
			// again.
			if (smallIcon == null && bigIconBmp == null)
				return null;

			// if either small or big icons are missing (null) set them equal to the other
			if (smallIcon == null)
				smallIcon = bigIconBmp;
			else if (bigIconBmp == null)
				bigIconBmp = smallIcon;

			// AddOrUpdate replaces any entry stored under the same key since the lookup above.
			m_iconCache.AddOrUpdate(identifier, smallIcon, bigIconBmp);

			// Example: a system icon loads only the small bitmap, which was copied into the big
			// slot, so a bigIcon request returns that same small bitmap.
			result = bigIcon ? bigIconBmp : smallIcon;
			return result;
		}

		/// <summary>
		/// Resolved on first access and kept for the process; if nothing usable comes back the
		/// literal fallback is stored.
		/// </summary>
		internal static string NewDirectoryDefaultName
		{
			get
			{
				lock (mNewDirectoryDefaultNameLock)
				{
					if (mNewDirectoryDefaultName == null)
					{
						mNewDirectoryDefaultName = GetDefaultFolderName();
						if (string.IsNullOrEmpty(mNewDirectoryDefaultName))
						{
							FileSystemLog.LogLine("WARNING: Unable to retrieve default new folder name");
							mNewDirectoryDefaultName = "New Folder";
						}
					}
				}

				return mNewDirectoryDefaultName;
			}
		}

		/// <summary>
		/// Reads the ItemName value under HKEY_CLASSES_ROOT\Folder\ShellNew and resolves it;
		/// registry access errors are swallowed and lead to the fallback.
		/// </summary>
		private static string GetDefaultFolderName()
		{
			string result = string.Empty;

			// retrieve the default name for new folders from the registry
			try
			{
				// retrieve the default name for new folders from the registry
				using (var regKey = Registry.ClassesRoot?.OpenSubKey("Folder\\ShellNew"))
				{
					// A missing key or value gives an empty string, which skips the indirect load
					// below.
					string defaultFolderIndirectoryPath = regKey?.GetValue("ItemName", "")?.ToString();
					string defaultFolderName;
					// ItemName holds an indirect string reference, so it is resolved to display
					// text; the result is kept only when resolution succeeds.
					if (!string.IsNullOrEmpty(defaultFolderIndirectoryPath) && ShlwApiDll.SHLoadIndirectStringPub(defaultFolderIndirectoryPath, out defaultFolderName))
						result = defaultFolderName;
				}
			}
			catch (SecurityException)
			{
				// ignore
			}
			catch (ArgumentException)
			{
				// ignore...
			}

			// A blank or whitespace result falls back to the literal name after logging.
			if (!string.IsNullOrWhiteSpace(result))
				return result;

			Log.LogLineApplication("Error: Could not get the \"new folder\" string from the registry");
			return "New Folder";
		}
	}
}
