using System;
using System.Runtime.InteropServices;

namespace ALLATO.Framework.NativeInterop
{
	/// <summary>Pins an array for native access; Dispose unpins it.</summary>
	public sealed class PinArray : IDisposable
	{
		public PinArray(Array argArray)
		{
			m_handle = GCHandle.Alloc(argArray, GCHandleType.Pinned);
			ElementSize = Marshal.SizeOf(argArray.GetType().GetElementType());
			Size = ElementSize * argArray.Length;
		}

		/// <summary>Address of the first element.</summary>
		public IntPtr Data => m_handle.AddrOfPinnedObject();

		/// <summary>Bytes of one element.</summary>
		public int ElementSize { get; }

		/// <summary>Bytes of the whole array.</summary>
		public int Size { get; }

		public void Dispose()
		{
			if (m_handle.IsAllocated)
			{
				m_handle.Free();
			}
		}

		private GCHandle m_handle;
	}
}
