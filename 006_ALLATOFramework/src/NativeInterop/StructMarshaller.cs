using System;
using System.Collections.Generic;
using System.Linq;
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

	public static class NativeArrayExtensions
	{
		/// <summary>Copies the items into one block of unmanaged memory; the caller frees it with Marshal.FreeHGlobal.</summary>
		public static IntPtr ToNativeArray<T>(this IEnumerable<T> argItems) where T : struct
		{
			var items = argItems.ToArray();
			var itemSize = Marshal.SizeOf<T>();
			var memory = Marshal.AllocHGlobal(Math.Max(itemSize * items.Length, 1));
			for (var i = 0; i < items.Length; i++)
			{
				Marshal.StructureToPtr(items[i], memory + i * itemSize, false);
			}

			return memory;
		}

		/// <summary>Copies one struct into unmanaged memory; the caller destroys and frees it.</summary>
		public static IntPtr ToNative<T>(this T argItem) where T : struct
		{
			var memory = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
			Marshal.StructureToPtr(argItem, memory, false);
			return memory;
		}

		/// <summary>Reads argCount structs laid out one after another at argMemory; none for a null pointer.</summary>
		public static T[] ToManagedArray<T>(this IntPtr argMemory, long argCount) where T : struct
		{
			if (argMemory == IntPtr.Zero || argCount <= 0)
			{
				return new T[0];
			}

			var itemSize = Marshal.SizeOf<T>();
			var items = new T[argCount];
			for (var i = 0; i < argCount; i++)
			{
				items[i] = Marshal.PtrToStructure<T>(argMemory + i * itemSize);
			}

			return items;
		}
	}
}
