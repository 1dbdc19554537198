/*
 * Declares the shell's COM interfaces IShellFolder, IEnumIDList, IShellItem and IExtractIcon, and
 * the enums their calls take or return. Every method is PreserveSig, so a failure comes back as an
 * HRESULT to compare with the HRESULT constants rather than as an exception. Shell32Dll gets an
 * IShellFolder from SHBindToParent by this interface's GUID and an IShellItem from
 * SHCreateShellItem. Item ids cross these calls as raw IntPtr values, which callers wrap in Pidl
 * objects to own them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;

namespace ALLATO.FileSystem.ShellWrappers.Internals.COMInterfaces
{
	// For ComImport interfaces the method order must match the native vtable order after IUnknown.

	/// <summary>
	/// https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-ishellfolder
	/// </summary>
	[ComImport]
	[Guid("000214E6-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IShellFolder
	{
		[PreserveSig]
		int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
			uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);

		[PreserveSig]
		int EnumObjects(IntPtr hwnd, int grfFlags, out IEnumIDList ppenumIDList);

		[PreserveSig]
		int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

		[PreserveSig]
		int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

		[PreserveSig]
		int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

		[PreserveSig]
		int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

		/// <summary>
		/// SizeParamIndex = 0 makes the marshaller size apidl from cidl. rgfInOut goes in as the
		/// attributes asked for and comes back with those the items have.
		/// </summary>
		[PreserveSig]
		int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, ref SFGAO rgfInOut);

		/// <summary>
		/// SizeParamIndex = 1 takes the array length from cidl. The result is declared uint, so
		/// S_OK still reads as 0.
		/// </summary>
		[PreserveSig]
		uint GetUIObjectOf(IntPtr hwndOwner, int cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl,
			ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

		/// <summary>
		/// When the call succeeds, pName holds one of the STRRET forms; ShlwApiDll.StrRetToBSTRPub
		/// turns it into a string and frees what it held.
		/// </summary>
		[PreserveSig]
		int GetDisplayNameOf(IntPtr pidl, SHGDN uFlags, out ShlwApiDll.STRRET pName);

		[PreserveSig]
		int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGDN uFlags, out IntPtr ppidlOut);
	}

	/// <summary>
	/// https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-ienumidlist
	/// </summary>
	[ComImport]
	[Guid("000214F2-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IEnumIDList
	{
		/// <summary>
		/// rgelt is a single IntPtr passed by ref, so it has room for only one id per call.
		/// pceltFetched tells how many ids came back.
		/// </summary>
		[PreserveSig]
		int Next(int celt, ref IntPtr rgelt, out int pceltFetched);

		[PreserveSig]
		int Skip(int celt);

		[PreserveSig]
		int Reset();

		[PreserveSig]
		int Clone(ref IEnumIDList ppenum);
	}

	/// <summary>
	/// https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-ishellitem
	/// </summary>
	[ComImport]
	[Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IShellItem
	{
		/// <summary>
		/// LPStruct passes each Guid by pointer, as the native signature expects.
		/// </summary>
		[PreserveSig]
		int BindToHandler(IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid bhid,
			[MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);

		[PreserveSig]
		int GetParent(out IShellItem ppsi);

		/// <summary>
		/// The name comes back as a raw pointer, so the caller has to read the string and free it
		/// itself.
		/// </summary>
		[PreserveSig]
		int GetDisplayName(SIGDN sigdnName, out IntPtr ppszName);

		[PreserveSig]
		int GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

		[PreserveSig]
		int Compare(IShellItem psi, uint hint, out int piOrder);
	}

	/// <summary>
	/// https://learn.microsoft.com/en-us/windows/win32/api/shlobj_core/nn-shlobj_core-iextracticonw
	/// </summary>
	[ComImport]
	[Guid("000214FA-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IExtractIcon
	{
		/// <summary>
		/// The shell writes at most cchMax characters into szIconFile, so the StringBuilder needs
		/// at least that capacity.
		/// </summary>
		[PreserveSig]
		int GetIconLocation(uint uFlags, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder szIconFile, int cchMax,
			ref int piIndex, out IExtractIconOutputFlags pwFlags);

		[PreserveSig]
		int Extract([MarshalAs(UnmanagedType.LPWStr)] string pszFile, uint nIconIndex, ref IntPtr phiconLarge,
			ref IntPtr phiconSmall, uint nIconSize);
	}

	/// <summary>
	/// Values are passed to the shell as is and must match its GIL_ output constants.
	/// </summary>
	[Flags]
	internal enum IExtractIconOutputFlags : uint
	{
		/// <summary>
		/// These are bit flags, so one returned value can carry several of them.
		/// </summary>
		GIL_NONE = 0x0000,
		GIL_SIMULATEDOC = 0x0001,
		GIL_PERINSTANCE = 0x0002,
		GIL_PERCLASS = 0x0004,
		GIL_NOTFILENAME = 0x0008,
		GIL_DONTCACHE = 0x0010,
		GIL_SHIELD = 0x0200,
		GIL_FORCENOSHIELD = 0x0400
	}

	/// <summary>
	/// Values are passed to the shell as is and must match its SIGDN constants.
	/// </summary>
	internal enum SIGDN : uint
	{
		/// <summary>
		/// These values are single choices, not flags, and are never combined.
		/// </summary>
		NORMALDISPLAY = 0x00000000,
		PARENTRELATIVEPARSING = 0x80018001,
		DESKTOPABSOLUTEPARSING = 0x80028000,
		PARENTRELATIVEEDITING = 0x80031001,
		DESKTOPABSOLUTEEDITING = 0x8004C000,
		FILESYSPATH = 0x80058000,
		URL = 0x80068000,
		PARENTRELATIVEFORADDRESSBAR = 0x8007C001,
		PARENTRELATIVE = 0x80080001
	}
}
