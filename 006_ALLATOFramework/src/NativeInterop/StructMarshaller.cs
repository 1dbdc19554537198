using System;
using System.Runtime.InteropServices;

namespace ALLATO.Framework.NativeInterop
{
	/// <summary>Copies a struct to unmanaged memory for a native call; Dispose frees it.</summary>
	public sealed class StructMarshaller<T> : IDisposable where T : struct
	{
		public StructMarshaller(T argValue)
		{
			Pointer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
			Marshal.StructureToPtr(argValue, Pointer, false);
		}

		public IntPtr Pointer { get; private set; }

		public void Dispose()
		{
			if (Pointer != IntPtr.Zero)
			{
				Marshal.DestroyStructure<T>(Pointer);
				Marshal.FreeHGlobal(Pointer);
				Pointer = IntPtr.Zero;
			}
		}
	}
}
