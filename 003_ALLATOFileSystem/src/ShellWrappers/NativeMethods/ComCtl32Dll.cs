using System;

namespace ALLATO.FileSystem.ShellWrappers.NativeMethods
{
	/// <summary>
	/// comctl32 functions: image lists and window subclassing (used to receive the shell's change
	/// notification messages on the given window); entry points as partial methods.
	/// </summary>
	internal static partial class ComCtl32Dll
	{
		internal delegate IntPtr SUBCLASSPROC(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam, UIntPtr uIdSubclass, UIntPtr dwRefData);

		internal static partial IntPtr ImageList_GetIcon(IntPtr himl, int i, uint flags);
		internal static partial bool SetWindowSubclass(IntPtr hWnd, SUBCLASSPROC pfnSubclass, UIntPtr uIdSubclass, UIntPtr dwRefData);
		internal static partial bool RemoveWindowSubclass(IntPtr hWnd, SUBCLASSPROC pfnSubclass, UIntPtr uIdSubclass);
		internal static partial IntPtr DefSubclassProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
	}
}
