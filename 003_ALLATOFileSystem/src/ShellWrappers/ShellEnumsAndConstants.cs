using System;

namespace ALLATO.FileSystem.ShellWrappers
{
	/// <summary>
	/// Constants of the shell's file operation (SHFileOperation). Values are passed to the shell
	/// as is and must match its FO_ and FOF_ constants.
	/// </summary>
	internal static class ShellEnumsAndConstants
	{
		internal enum FO : uint
		{
			FO_MOVE = 0x0001,
			FO_COPY = 0x0002,
			FO_DELETE = 0x0003,
			FO_RENAME = 0x0004
		}

		[Flags]
		internal enum FOF : ushort
		{
			FOF_MULTIDESTFILES = 0x0001,
			FOF_CONFIRMMOUSE = 0x0002,
			FOF_SILENT = 0x0004,
			FOF_RENAMEONCOLLISION = 0x0008,
			FOF_NOCONFIRMATION = 0x0010,
			FOF_WANTMAPPINGHANDLE = 0x0020,
			FOF_ALLOWUNDO = 0x0040,
			FOF_FILESONLY = 0x0080,
			FOF_SIMPLEPROGRESS = 0x0100,
			FOF_NOCONFIRMMKDIR = 0x0200,
			FOF_NOERRORUI = 0x0400,
			FOF_NOCOPYSECURITYATTRIBS = 0x0800,
			FOF_NORECURSION = 0x1000,
			FOF_NO_CONNECTED_ELEMENTS = 0x2000,
			FOF_WANTNUKEWARNING = 0x4000
		}

		/// <summary>
		/// SHGetFileInfo flags used to find an item's icon.
		/// </summary>
		[Flags]
		internal enum SHGFI : uint
		{
			SHGFI_ICONLOCATION = 0x000001000,
			SHGFI_SYSICONINDEX = 0x000004000,
			SHGFI_LARGEICON = 0x000000000,
			SHGFI_SMALLICON = 0x000000001,
			SHGFI_PIDL = 0x000000008
		}

		internal const int MAX_PATH = 260;
	}

	/// <summary>
	/// Shell special folders (CSIDL values) that the file system asks for.
	/// </summary>
	internal enum SpecialFolderType : int
	{
		Desktop = 0x0000,
		MyDocuments = 0x0005,
		Computer = 0x0011,
		MyPictures = 0x0027
	}

	/// <summary>
	/// Result codes of the shell's COM calls.
	/// </summary>
	internal static class HRESULT
	{
		public const int S_OK = 0;
		public const int S_FALSE = 1;
		public const int E_NOTIMPL = unchecked((int)0x80004001);
		public const int E_NOINTERFACE = unchecked((int)0x80004002);
		public const int E_FAIL = unchecked((int)0x80004005);
		public const int E_INVALIDARG = unchecked((int)0x80070057);
		public const int E_FILENOTFOUND = unchecked((int)0x80070002);
	}
}
