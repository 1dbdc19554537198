// Stand-in for shell32.dll's functions that Shell32Dll declares: item id lists, special folders,
// shell items, directory creation and SHFileOperation, done with System.IO (the recycle bin is a
// plain delete; there are no dialogs and no icons), and change notifications (see
// ChangeNotifications.cs).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ALLATO.FileSystem.ShellWrappers.Internals.COMInterfaces;
using ShellStandIn;

namespace ALLATO.FileSystem.ShellWrappers.NativeMethods
{
	internal static partial class Shell32Dll
	{
		private static partial void ILFree(IntPtr pidl) => Marshal.FreeCoTaskMem(pidl);

		private static partial IntPtr ILClone(IntPtr pidl)
		{
			uint size = IdList.Size(pidl);
			IntPtr copy = Marshal.AllocCoTaskMem((int)size);
			var bytes = new byte[size];
			Marshal.Copy(pidl, bytes, 0, bytes.Length);
			Marshal.Copy(bytes, 0, copy, bytes.Length);
			return copy;
		}

		private static partial IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2) =>
			IdList.Write(IdList.Read(pidl1).Concat(IdList.Read(pidl2)));

		private static partial bool ILRemoveLastID(IntPtr pidl)
		{
			int last = IdList.LastIdOffset(pidl);
			if (last < 0)
				return false;
			Marshal.WriteInt16(pidl, last, 0);
			return true;
		}

		private static partial bool ILIsEqual(IntPtr pidl1, IntPtr pidl2) =>
			IdList.Read(pidl1).SequenceEqual(IdList.Read(pidl2));

		private static partial bool ILIsParent(IntPtr pidl1, IntPtr pidl2, bool fImmediate)
		{
			string[] parent = IdList.Read(pidl1);
			string[] child = IdList.Read(pidl2);
			if (child.Length <= parent.Length || (fImmediate && child.Length != parent.Length + 1))
				return false;
			return child.Take(parent.Length).SequenceEqual(parent);
		}

		private static partial uint ILGetSize(IntPtr pidl) => IdList.Size(pidl);

		private static partial int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl)
		{
			ppidl = IntPtr.Zero;
			string[] ids;
			switch ((SpecialFolderType)nFolder)
			{
				case SpecialFolderType.Desktop:
					ids = new string[0];
					break;
				case SpecialFolderType.Computer:
					ids = new[] { IdList.ComputerId };
					break;
				case SpecialFolderType.MyDocuments:
					ids = IdList.FromPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
					break;
				case SpecialFolderType.MyPictures:
					ids = IdList.FromPath(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
					break;
				// Only these four folders resolve here, and any other value gives E_INVALIDARG;
				// the shell resolves the other CSIDL values too.
				default:
					ids = null;
					break;
			}

			if (ids == null)
				return HRESULT.E_INVALIDARG;

			ppidl = IdList.Write(ids);
			return HRESULT.S_OK;
		}

		private static partial bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath)
		{
			string path = IdList.ToPath(IdList.Read(pidl));
			if (path == null)
				return false;
			pszPath.Append(path);
			return true;
		}

		private static partial IntPtr SHSimpleIDListFromPath(string pszPath)
		{
			string[] ids = IdList.FromPath(pszPath);
			return ids == null ? IntPtr.Zero : IdList.Write(ids);
		}

		/// <summary>
		/// psfParent is ignored here, so a null pidlParent makes pidl count from the desktop; the
		/// shell takes pidl relative to psfParent in that case.
		/// </summary>
		private static partial int SHCreateShellItem(IntPtr pidlParent, IShellFolder psfParent, IntPtr pidl, out IShellItem ppsi)
		{
			ppsi = new StandInShellItem(new ShellEntry(IdList.Read(pidlParent).Concat(IdList.Read(pidl)).ToArray()));
			return HRESULT.S_OK;
		}

		private static partial int SHBindToParent(IntPtr pidl, ref Guid riid, out IShellFolder ppv, out IntPtr ppidlLast)
		{
			ppv = null;
			ppidlLast = IntPtr.Zero;
			int last = IdList.LastIdOffset(pidl);
			// Only IShellFolder is handed out here; the shell gives any interface the parent
			// folder supports.
			if (last < 0 || riid != typeof(IShellFolder).GUID)
				return HRESULT.E_INVALIDARG;

			string[] ids = IdList.Read(pidl);
			ppv = new StandInShellFolder(new ShellEntry(ids.Take(ids.Length - 1).ToArray()));
			ppidlLast = pidl + last;
			return HRESULT.S_OK;
		}

		private const int ERROR_ACCESS_DENIED = 5;
		private const int ERROR_BAD_PATHNAME = 161;
		private const int ERROR_CANNOT_MAKE = 82;

		private static partial int SHCreateDirectoryEx(IntPtr hwnd, string pszPath, IntPtr psa)
		{
			if (string.IsNullOrEmpty(pszPath) || !Path.IsPathRooted(pszPath))
				return ERROR_BAD_PATHNAME;
			if (System.IO.Directory.Exists(pszPath))
				return ERROR_ALREADY_EXISTS;
			if (System.IO.File.Exists(pszPath))
				return ERROR_FILE_EXISTS;

			try
			{
				System.IO.Directory.CreateDirectory(pszPath);
				return ERROR_SUCCESS;
			}
			catch (UnauthorizedAccessException)
			{
				return ERROR_ACCESS_DENIED;
			}
			catch (IOException)
			{
				return ERROR_CANNOT_MAKE;
			}
		}

		private static partial int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp) => FileOperation.Run(ref lpFileOp);

		/// <summary>
		/// Nothing is filled in and zero always comes back; the shell fills psfi with the icon,
		/// names or attributes that uFlags ask for.
		/// </summary>
		private static partial IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, ShellEnumsAndConstants.SHGFI uFlags) => IntPtr.Zero;

		private static partial int SHDefExtractIcon(string pszIconFile, int iIndex, uint uFlags, out IntPtr phiconLarge, out IntPtr phiconSmall, uint nIconSize)
		{
			phiconLarge = IntPtr.Zero;
			phiconSmall = IntPtr.Zero;
			return HRESULT.S_FALSE;
		}

		/// <summary>
		/// Only the first entry is read, and fSources is not passed on; the shell watches each of
		/// the cEntries entries.
		/// </summary>
		internal static partial uint SHChangeNotifyRegister(IntPtr hwnd, SHCNRF fSources, SHCNE fEvents, uint wMsg, int cEntries, ref SHChangeNotifyEntry pshcne) =>
			ChangeNotifications.Register(hwnd, fEvents, wMsg, IdList.Read(pshcne.pidl), pshcne.fRecursive);

		internal static partial bool SHChangeNotifyDeregister(uint ulID) => ChangeNotifications.Deregister(ulID);

		internal static partial IntPtr SHChangeNotification_Lock(IntPtr hChange, uint dwProcId, out IntPtr pppidl, out SHCNE plEvent) =>
			ChangeNotifications.Lock(hChange, out pppidl, out plEvent);

		internal static partial bool SHChangeNotification_Unlock(IntPtr hLock) => hLock != IntPtr.Zero;
	}
}

namespace ShellStandIn
{
	using ALLATO.FileSystem.ShellWrappers;
	using ALLATO.FileSystem.ShellWrappers.NativeMethods;
	using FOF = ALLATO.FileSystem.ShellWrappers.ShellEnumsAndConstants.FOF;
	using FO = ALLATO.FileSystem.ShellWrappers.ShellEnumsAndConstants.FO;

	/// <summary>
	/// SHFileOperation over System.IO. With FOF_MULTIDESTFILES each destination is the full target
	/// path of its item, otherwise the folder to put the items in. An existing target is replaced,
	/// or with FOF_RENAMEONCOLLISION the item gets a free name "name (2)". Nobody can cancel here, so
	/// no operation is ever reported aborted; failures come back as the result code.
	/// </summary>
	internal static class FileOperation
	{
		private const int DE_INVALIDFILES = 0x7C;
		private const int DE_ACCESSDENIEDSRC = 0x78;
		private const int DE_MANYSRC1DEST = 0x72;
		private const int DE_SAMEFILE = 0x71;
		private const int DE_DESTSUBTREE = 0x76;
		private const int ERRORONDEST = 0x10000;

		public static int Run(ref Shell32Dll.SHFILEOPSTRUCT op)
		{
			string[] sources = Split(op.pFrom);
			string[] destinations = Split(op.pTo);
			bool multiDest = (op.fFlags & FOF.FOF_MULTIDESTFILES) != 0;

			if (sources.Length == 0)
				return DE_INVALIDFILES;
			if (op.wFunc != FO.FO_DELETE && multiDest && destinations.Length != sources.Length)
				return DE_MANYSRC1DEST;

			for (int i = 0; i < sources.Length; i++)
			{
				string source = sources[i];
				bool isDirectory = Directory.Exists(source);
				if (!isDirectory && !File.Exists(source))
					return DE_INVALIDFILES;

				try
				{
					// FOF_ALLOWUNDO is not looked at: items are deleted outright, where the shell
					// would move them to the recycle bin.
					if (op.wFunc == FO.FO_DELETE)
					{
						if (isDirectory)
							Directory.Delete(source, true);
						else
							File.Delete(source);
						continue;
					}

					// FO_RENAME takes the move path here, so without FOF_MULTIDESTFILES the item
					// goes into pTo as a folder; the shell uses pTo as the item's new name.
					string target = multiDest ? destinations[i] : Path.Combine(destinations[0], Path.GetFileName(source));
					if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.Ordinal))
						return DE_SAMEFILE;
					if (isDirectory && Path.GetFullPath(target).StartsWith(Path.GetFullPath(source).TrimEnd('/') + "/", StringComparison.Ordinal))
						return DE_DESTSUBTREE;

					// The target is replaced or renamed without asking, whatever
					// FOF_NOCONFIRMATION says; the shell asks first unless that flag is set.
					if (Directory.Exists(target) || File.Exists(target))
					{
						if ((op.fFlags & FOF.FOF_RENAMEONCOLLISION) != 0)
							target = FreeName(target);
						else if (op.wFunc != FO.FO_COPY || !isDirectory)
							Delete(target);
					}

					string parent = Path.GetDirectoryName(target);
					if (!string.IsNullOrEmpty(parent))
						Directory.CreateDirectory(parent);

					if (op.wFunc == FO.FO_COPY)
					{
						if (isDirectory)
							CopyDirectory(source, target);
						else
							File.Copy(source, target, true);
					}
					else if (isDirectory)
					{
						Directory.Move(source, target);
					}
					else
					{
						File.Move(source, target);
					}
				}
				catch (UnauthorizedAccessException)
				{
					return DE_ACCESSDENIEDSRC;
				}
				catch (IOException)
				{
					return ERRORONDEST;
				}
			}

			return 0;
		}

		private static string[] Split(string list) =>
			list == null ? new string[0] : list.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);

		private static void Delete(string path)
		{
			if (Directory.Exists(path))
				Directory.Delete(path, true);
			else
				File.Delete(path);
		}

		private static string FreeName(string target)
		{
			string folder = Path.GetDirectoryName(target);
			string name = Path.GetFileNameWithoutExtension(target);
			string extension = Path.GetExtension(target);
			for (int n = 2; ; n++)
			{
				string candidate = Path.Combine(folder, $"{name} ({n}){extension}");
				if (!Directory.Exists(candidate) && !File.Exists(candidate))
					return candidate;
			}
		}

		private static void CopyDirectory(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			foreach (string directory in Directory.GetDirectories(source))
				CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
		}
	}
}
