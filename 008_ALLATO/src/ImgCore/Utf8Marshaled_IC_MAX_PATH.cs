using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace ImgCore
{
	/// <summary>
	/// A fixed-size inline UTF-8 buffer of IC_MAX_PATH bytes that stands in for a native char array
	/// in the engine's structs, so paths with non-ASCII characters survive marshalling.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct Utf8Marshaled_IC_MAX_PATH
	{
		public const int IC_MAX_PATH = 260;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = IC_MAX_PATH)]
		private byte[] m_utf8Bytes;

		public static Utf8Marshaled_IC_MAX_PATH Create(string argValue)
		{
			return new Utf8Marshaled_IC_MAX_PATH { Value = argValue };
		}

		/// <summary>
		/// The text up to the first zero byte. Setting it stores at most IC_MAX_PATH - 1 bytes, so
		/// a terminating zero always remains.
		/// </summary>
		public string Value
		{
			get
			{
				if (m_utf8Bytes == null)
					return string.Empty;
				int length = Array.IndexOf(m_utf8Bytes, (byte)0);
				return Encoding.UTF8.GetString(m_utf8Bytes, 0, length < 0 ? m_utf8Bytes.Length : length);
			}
			set
			{
				var bytes = new byte[IC_MAX_PATH];
				if (!string.IsNullOrEmpty(value))
				{
					var encoded = Encoding.UTF8.GetBytes(value);
					Array.Copy(encoded, bytes, Math.Min(encoded.Length, IC_MAX_PATH - 1));
				}
				m_utf8Bytes = bytes;
			}
		}

		public override string ToString() => Value;
	}
}
