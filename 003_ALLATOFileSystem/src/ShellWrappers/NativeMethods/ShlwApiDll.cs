using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ALLATO.FileSystem.ShellWrappers.NativeMethods
{
	/// <summary>
	/// shlwapi functions the file system uses; entry points as partial methods, like Shell32Dll.
	/// </summary>
	internal static partial class ShlwApiDll
	{
		internal const uint STRRET_WSTR = 0x0000;
		internal const uint STRRET_OFFSET = 0x0001;
		internal const uint STRRET_CSTR = 0x0002;

		/// <summary>
		/// A name returned by IShellFolder::GetDisplayNameOf: a string the caller frees, an offset
		/// into the item's id, or an inline ANSI string.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 272)]
		internal struct STRRET
		{
			[FieldOffset(0)]
			public uint uType;
			[FieldOffset(8)]
			public IntPtr pOleStr;
			[FieldOffset(8)]
			public uint uOffset;
		}

		private static partial int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, out string pbstr);
		private static partial int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, uint cchOutBuf, IntPtr ppvReserved);

		/// <summary>
		/// Converts the name and frees what the STRRET held.
		/// </summary>
		internal static bool StrRetToBSTRPub(ref STRRET strRet, IntPtr pidl, out string name)
		{
			if (StrRetToBSTR(ref strRet, pidl, out name) == HRESULT.S_OK && name != null)
				return true;

			name = string.Empty;
			return false;
		}

		/// <summary>
		/// Resolves an indirect string such as "@shell32.dll,-30396".
		/// </summary>
		internal static bool SHLoadIndirectStringPub(string source, out string result)
		{
			var builder = new StringBuilder(1024);
			if (SHLoadIndirectString(source, builder, (uint)builder.Capacity, IntPtr.Zero) == HRESULT.S_OK)
			{
				result = builder.ToString();
				return true;
			}

			result = string.Empty;
			return false;
		}
	}
}
