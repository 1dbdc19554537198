using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ALLATO.Framework.NativeInterop
{
	/// <summary>A string held in a struct as fixed-length UTF-8 bytes.</summary>
	public interface IUtf8MarshaledString
	{
		string Value { get; }
	}

	public static class Utf8MarshalHelper
	{
		/// <summary>Encodes argValue as UTF-8 into exactly argLength bytes, cut if longer and always zero-terminated.</summary>
		public static void StringToFixedLengthUtf8Bytes(string argValue, ref byte[] argBytes, int argLength)
		{
			argBytes = new byte[argLength];
			var encoded = Encoding.UTF8.GetBytes(argValue ?? string.Empty);
			Array.Copy(encoded, argBytes, Math.Min(encoded.Length, argLength - 1));
		}

		/// <summary>Decodes UTF-8 bytes up to the first zero.</summary>
		public static string StringFromUtf8Bytes(byte[] argBytes)
		{
			if (argBytes == null)
			{
				return string.Empty;
			}

			var length = Array.IndexOf(argBytes, (byte)0);
			return Encoding.UTF8.GetString(argBytes, 0, length < 0 ? argBytes.Length : length);
		}
	}

	/// <summary>Passes a string to native code as a zero-terminated UTF-8 buffer.</summary>
	public sealed class Utf8Marshaler : ICustomMarshaler
	{
		public static ICustomMarshaler GetInstance(string argCookie) => s_instance;

		public IntPtr MarshalManagedToNative(object argManagedObject)
		{
			if (argManagedObject == null)
			{
				return IntPtr.Zero;
			}

			var bytes = Encoding.UTF8.GetBytes((string)argManagedObject);
			var buffer = Marshal.AllocHGlobal(bytes.Length + 1);
			Marshal.Copy(bytes, 0, buffer, bytes.Length);
			Marshal.WriteByte(buffer, bytes.Length, 0);
			return buffer;
		}

		public object MarshalNativeToManaged(IntPtr argNativeData)
		{
			if (argNativeData == IntPtr.Zero)
			{
				return null;
			}

			var length = 0;
			while (Marshal.ReadByte(argNativeData, length) != 0)
			{
				length++;
			}

			var bytes = new byte[length];
			Marshal.Copy(argNativeData, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes);
		}

		public void CleanUpNativeData(IntPtr argNativeData) => Marshal.FreeHGlobal(argNativeData);

		public void CleanUpManagedData(object argManagedObject)
		{
		}

		public int GetNativeDataSize() => -1;

		private static readonly Utf8Marshaler s_instance = new Utf8Marshaler();
	}
}
