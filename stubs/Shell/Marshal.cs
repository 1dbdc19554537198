// Stand-in for the runtime's COM interop as the shell handle wrappers in
// ALLATO.FileSystem.ShellWrappers.Internals use it (Mono cannot turn interface pointers into
// objects here): the shell stand-in's interface pointers are GC handles of managed objects, which
// GetTypedObjectForIUnknown resolves and Release frees. Everything else goes to the runtime's
// Marshal. Being in that namespace, this class is the Marshal those wrappers see.
using System;

namespace ALLATO.FileSystem.ShellWrappers.Internals
{
	internal static class Marshal
	{
		public static object GetTypedObjectForIUnknown(IntPtr pUnk, Type t)
		{
			object target = ShellStandIn.InterfacePointers.Resolve(pUnk);
			return t.IsInstanceOfType(target) ? target : null;
		}

		public static int Release(IntPtr pUnk)
		{
			ShellStandIn.InterfacePointers.Release(pUnk);
			return 0;
		}

		/// <summary>
		/// The stand-in's objects are managed; the garbage collector releases them.
		/// </summary>
		public static int ReleaseComObject(object o) => 0;

		/// <summary>
		/// The shell's strings are UTF-16, which is what Auto means on Windows.
		/// </summary>
		public static string PtrToStringAuto(IntPtr ptr) => System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);

		public static void FreeCoTaskMem(IntPtr ptr) => System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
	}
}
