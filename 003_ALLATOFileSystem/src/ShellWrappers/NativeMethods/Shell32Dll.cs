using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using ALLATO.FileSystem.ShellWrappers.Internals;
using ALLATO.FileSystem.ShellWrappers.Internals.COMInterfaces;

namespace ALLATO.FileSystem.ShellWrappers.NativeMethods
{
	/// <summary>
	/// shell32 functions the file system uses. The entry points are declared as partial methods
	/// (their bodies come with the shell the build binds to); the *Pub methods wrap them in Pidl
	/// and handle objects that own what the shell hands out.
	/// </summary>
	internal static partial class Shell32Dll
	{
		#region Structures

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public ShellEnumsAndConstants.FO wFunc;
			/// <summary>Double-null terminated list of paths.</summary>
			public string pFrom;
			/// <summary>Double-null terminated list of paths.</summary>
			public string pTo;
			public ShellEnumsAndConstants.FOF fFlags;
			[MarshalAs(UnmanagedType.Bool)]
			public bool fAnyOperationsAborted;
			public IntPtr hNameMappings;
			public string lpszProgressTitle;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ShellEnumsAndConstants.MAX_PATH)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct SHChangeNotifyEntry
		{
			public IntPtr pidl;
			[MarshalAs(UnmanagedType.Bool)]
			public bool fRecursive;
		}

		#endregion

		#region Entry points

		private static partial void ILFree(IntPtr pidl);
		private static partial IntPtr ILClone(IntPtr pidl);
		private static partial IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);
		private static partial bool ILRemoveLastID(IntPtr pidl);
		private static partial bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);
		private static partial bool ILIsParent(IntPtr pidl1, IntPtr pidl2, bool fImmediate);
		private static partial uint ILGetSize(IntPtr pidl);
		private static partial int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);
		private static partial bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath);
		private static partial IntPtr SHSimpleIDListFromPath(string pszPath);
		private static partial int SHCreateShellItem(IntPtr pidlParent, IShellFolder psfParent, IntPtr pidl, out IShellItem ppsi);
		private static partial int SHBindToParent(IntPtr pidl, ref Guid riid, out IShellFolder ppv, out IntPtr ppidlLast);
		private static partial int SHCreateDirectoryEx(IntPtr hwnd, string pszPath, IntPtr psa);
		private static partial int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
		private static partial IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, ShellEnumsAndConstants.SHGFI uFlags);
		private static partial int SHDefExtractIcon(string pszIconFile, int iIndex, uint uFlags, out IntPtr phiconLarge, out IntPtr phiconSmall, uint nIconSize);
		internal static partial uint SHChangeNotifyRegister(IntPtr hwnd, SHCNRF fSources, SHCNE fEvents, uint wMsg, int cEntries, ref SHChangeNotifyEntry pshcne);
		internal static partial bool SHChangeNotifyDeregister(uint ulID);
		internal static partial IntPtr SHChangeNotification_Lock(IntPtr hChange, uint dwProcId, out IntPtr pppidl, out SHCNE plEvent);
		internal static partial bool SHChangeNotification_Unlock(IntPtr hLock);

		#endregion

		#region Id lists

		internal static void ILFreePub(IntPtr pidl)
		{
			if (pidl != IntPtr.Zero)
				ILFree(pidl);
		}

		internal static IntPtr ILClonePub(IntPtr pidl)
		{
			return ILClone(pidl);
		}

		internal static uint ILGetSizePub(IntPtr pidl)
		{
			return ILGetSize(pidl);
		}

		/// <summary>
		/// The result is a new absolute Pidl; it stays Simple when the parent is Simple.
		/// </summary>
		internal static Pidl ILCombinePub(Pidl parent, Pidl child)
		{
			if (parent == null || child == null)
				return null;

			return UsingHandles(parent, child, (p1, p2) =>
			{
				IntPtr combined = ILCombine(p1, p2);
				return combined == IntPtr.Zero ? null : new Pidl(combined, parent.IsSimple ? Pidl.PidlType.Simple : Pidl.PidlType.Valid);
			});
		}

		/// <summary>
		/// Returns a new Pidl for the parent, or null when the given one has no id left to remove
		/// (the desktop).
		/// </summary>
		internal static Pidl ILRemoveLastIDPub(Pidl pidl)
		{
			return UsingHandle(pidl, p =>
			{
				IntPtr copy = ILClone(p);
				if (!ILRemoveLastID(copy))
				{
					ILFree(copy);
					return null;
				}
				return new Pidl(copy, pidl.Type);
			});
		}

		internal static bool ILIsEqualPub(Pidl pidl1, Pidl pidl2)
		{
			return UsingHandles(pidl1, pidl2, (p1, p2) => ILIsEqual(p1, p2));
		}

		internal static bool ILIsParentPub(Pidl parent, Pidl child, bool immediate)
		{
			if (parent == null || child == null)
				return false;

			return UsingHandles(parent, child, (p1, p2) => ILIsParent(p1, p2, immediate));
		}

		/// <summary>
		/// Runs the call with both raw pointers referenced; a closed Pidl gives the default result.
		/// </summary>
		/// <summary>
		/// Calls with the Pidl's handle, held for the call; default when the Pidl is null or closed.
		/// </summary>
		private static T UsingHandle<T>(Pidl pidl, Func<IntPtr, T> call)
		{
			if (pidl == null)
				return default(T);

			IntPtr p = pidl.Handle;
			if (p == IntPtr.Zero)
				return default(T);

			try
			{
				return call(p);
			}
			finally
			{
				pidl.DangerousRelease();
			}
		}

		private static T UsingHandles<T>(Pidl pidl1, Pidl pidl2, Func<IntPtr, IntPtr, T> call)
		{
			IntPtr p1 = pidl1.Handle;
			IntPtr p2 = IntPtr.Zero;
			try
			{
				if (p1 == IntPtr.Zero)
					return default(T);

				p2 = pidl2.Handle;
				if (p2 == IntPtr.Zero)
					return default(T);

				return call(p1, p2);
			}
			finally
			{
				if (p1 != IntPtr.Zero)
					pidl1.DangerousRelease();
				if (p2 != IntPtr.Zero)
					pidl2.DangerousRelease();
			}
		}

		#endregion

		#region Items and folders

		internal static bool SHGetSpecialFolderLocation(SpecialFolderType folder, out Pidl pidl)
		{
			pidl = null;
			if (SHGetSpecialFolderLocation(IntPtr.Zero, (int)folder, out IntPtr p) != HRESULT.S_OK || p == IntPtr.Zero)
				return false;

			pidl = new Pidl(p, Pidl.PidlType.Valid);
			return true;
		}

		/// <summary>
		/// False for items without a file system path (virtual folders) and for closed Pidls.
		/// </summary>
		internal static bool SHGetPathFromIDList(Pidl pidl, out string path)
		{
			path = string.Empty;
			if (pidl == null)
				return false;

			IntPtr p = pidl.Handle;
			if (p == IntPtr.Zero)
				return false;

			try
			{
				var builder = new StringBuilder(ShellEnumsAndConstants.MAX_PATH * 4);
				if (!SHGetPathFromIDListW(p, builder))
					return false;

				path = builder.ToString();
				return true;
			}
			finally
			{
				pidl.DangerousRelease();
			}
		}

		internal static Pidl SHSimpleIDListFromPathPub(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			IntPtr p = SHSimpleIDListFromPath(path);
			return p == IntPtr.Zero ? null : new Pidl(p, Pidl.PidlType.Simple);
		}

		internal static ShellItemHandle SHCreateShellItemPub(Pidl pidl)
		{
			return UsingHandle(pidl, p =>
			{
				if (SHCreateShellItem(IntPtr.Zero, null, p, out IShellItem item) != HRESULT.S_OK || item == null)
					return null;

				return new ShellItemHandle(item);
			});
		}

		/// <summary>
		/// Gives the parent folder of the item and a copy of the item's last id.
		/// </summary>
		internal static ShellFolderHandle SHBindToParentPub(Pidl pidl, out Pidl childPidl)
		{
			childPidl = null;
			if (pidl == null)
				return null;

			IntPtr p = pidl.Handle;
			if (p == IntPtr.Zero)
				return null;

			try
			{
				Guid riid = typeof(IShellFolder).GUID;
				// ppidlLast points into the given id list, so it is copied before use.
				if (SHBindToParent(p, ref riid, out IShellFolder folder, out IntPtr last) != HRESULT.S_OK || folder == null)
					return null;

				if (last != IntPtr.Zero)
					childPidl = new Pidl(ILClone(last), Pidl.PidlType.Child);

				return new ShellFolderHandle(folder);
			}
			finally
			{
				pidl.DangerousRelease();
			}
		}

		#endregion

		#region File operations

		private const int ERROR_SUCCESS = 0;
		private const int ERROR_FILE_EXISTS = 80;
		private const int ERROR_ALREADY_EXISTS = 183;

		/// <summary>
		/// Creates the directory and any missing parents. An existing item counts as a failure
		/// and is reported through itemAlreadyExists.
		/// </summary>
		internal static bool SHCreateDirectoryPub(string path, IntPtr hwnd, out bool itemAlreadyExists)
		{
			int result = SHCreateDirectoryEx(hwnd, path, IntPtr.Zero);
			itemAlreadyExists = result == ERROR_ALREADY_EXISTS || result == ERROR_FILE_EXISTS;

			return result == ERROR_SUCCESS;
		}

		/// <summary>
		/// Items and destinations go to the shell as double-null terminated lists.
		/// </summary>
		internal static ShellFileSystemOperationResult SHFileOperationPub(string[] items, string[] destinations,
			ShellEnumsAndConstants.FO operation, ShellEnumsAndConstants.FOF flags, IntPtr hwnd,
			out bool hasAnyOperationAborted, string customProgressWindowTitle)
		{
			var op = new SHFILEOPSTRUCT
			{
				hwnd = hwnd,
				wFunc = operation,
				pFrom = ToDoubleNullList(items),
				pTo = destinations == null || destinations.Length == 0 ? null : ToDoubleNullList(destinations),
				fFlags = flags,
				lpszProgressTitle = customProgressWindowTitle
			};

			int result = SHFileOperation(ref op);
			hasAnyOperationAborted = op.fAnyOperationsAborted;

			return (ShellFileSystemOperationResult)(uint)result;
		}

		private static string ToDoubleNullList(string[] paths)
		{
			var builder = new StringBuilder();
			foreach (string path in paths)
				builder.Append(path).Append('\0');
			return builder.Append('\0').ToString();
		}

		#endregion

		#region Icons

		/// <summary>
		/// Asks for the item's system image list entries (small and large) and its icon location.
		/// True when any of them is known.
		/// </summary>
		internal static bool GetIconData(Pidl pidl, out string systemPath, out int pIP, out int pSysIndex,
			out IntPtr hResourceInstance, out IntPtr hListSmall)
		{
			systemPath = string.Empty;
			pIP = -1;
			pSysIndex = -1;
			hResourceInstance = IntPtr.Zero;
			hListSmall = IntPtr.Zero;

			if (pidl == null)
				return false;

			IntPtr p = pidl.Handle;
			if (p == IntPtr.Zero)
				return false;

			try
			{
				var info = new SHFILEINFO();
				uint size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(SHFILEINFO));

				hListSmall = SHGetFileInfo(p, 0, ref info, size,
					ShellEnumsAndConstants.SHGFI.SHGFI_PIDL | ShellEnumsAndConstants.SHGFI.SHGFI_SYSICONINDEX | ShellEnumsAndConstants.SHGFI.SHGFI_SMALLICON);
				if (hListSmall != IntPtr.Zero)
					pSysIndex = info.iIcon;

				info = new SHFILEINFO();
				hResourceInstance = SHGetFileInfo(p, 0, ref info, size,
					ShellEnumsAndConstants.SHGFI.SHGFI_PIDL | ShellEnumsAndConstants.SHGFI.SHGFI_SYSICONINDEX | ShellEnumsAndConstants.SHGFI.SHGFI_LARGEICON);
				if (hResourceInstance != IntPtr.Zero)
					pIP = info.iIcon;

				info = new SHFILEINFO();
				if (SHGetFileInfo(p, 0, ref info, size, ShellEnumsAndConstants.SHGFI.SHGFI_PIDL | ShellEnumsAndConstants.SHGFI.SHGFI_ICONLOCATION) != IntPtr.Zero)
				{
					systemPath = info.szDisplayName;
					if (pSysIndex < 0)
						pSysIndex = info.iIcon;
				}

				return hListSmall != IntPtr.Zero || !string.IsNullOrEmpty(systemPath);
			}
			finally
			{
				pidl.DangerousRelease();
			}
		}

		/// <summary>
		/// Small (16) and large (32) icons from an icon file; either may come back null.
		/// </summary>
		internal static void SHDefExtractIconPub(string iconFile, int index, IExtractIconInputFlags flags, out Bitmap bigIcon, out Bitmap smallIcon)
		{
			bigIcon = null;
			smallIcon = null;

			uint iconSize = (16u << 16) | 32u;
			if (SHDefExtractIcon(iconFile, index, (uint)flags, out IntPtr large, out IntPtr small, iconSize) != HRESULT.S_OK)
				return;

			bigIcon = IconToBitmap(large);
			smallIcon = IconToBitmap(small);
		}

		internal static Bitmap ImageList_GetIconPub(IntPtr imageList, int index, SHImageDrawingType flags)
		{
			return IconToBitmap(ComCtl32Dll.ImageList_GetIcon(imageList, index, (uint)flags));
		}

		private static Bitmap IconToBitmap(IntPtr hIcon)
		{
			if (hIcon == IntPtr.Zero)
				return null;

			Bitmap bitmap;
			using (Icon icon = Icon.FromHandle(hIcon))
				bitmap = icon.ToBitmap();
			DestroyIcon(hIcon);
			return bitmap;
		}

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DestroyIcon(IntPtr hIcon);

		#endregion
	}
}
