// Stand-in for shlwapi.dll's StrRetToBSTR and SHLoadIndirectString (there are no resource
// modules here, so indirect "@module,-id" strings do not resolve).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ALLATO.FileSystem.ShellWrappers.NativeMethods
{
	internal static partial class ShlwApiDll
	{
		private static partial int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, out string pbstr)
		{
			pbstr = null;
			if (pstr.uType != STRRET_WSTR || pstr.pOleStr == IntPtr.Zero)
				return HRESULT.E_INVALIDARG;

			pbstr = Marshal.PtrToStringUni(pstr.pOleStr);
			Marshal.FreeCoTaskMem(pstr.pOleStr);
			pstr.pOleStr = IntPtr.Zero;
			return HRESULT.S_OK;
		}

		private static partial int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, uint cchOutBuf, IntPtr ppvReserved)
		{
			if (string.IsNullOrEmpty(pszSource) || pszSource.StartsWith("@") || pszSource.Length >= cchOutBuf)
				return HRESULT.E_FAIL;

			pszOutBuf.Clear().Append(pszSource);
			return HRESULT.S_OK;
		}
	}
}
