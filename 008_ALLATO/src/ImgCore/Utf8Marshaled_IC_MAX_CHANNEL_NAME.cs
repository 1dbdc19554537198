using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace ImgCore
{
	/// <summary>
	/// A fixed-size inline UTF-8 buffer of IC_MAX_CHANNEL_NAME bytes for the name of an alpha
	/// channel in the engine's output destination, like <see cref="Utf8Marshaled_IC_MAX_PATH"/>.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct Utf8Marshaled_IC_MAX_CHANNEL_NAME
	{
		public const int IC_MAX_CHANNEL_NAME = 64;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = IC_MAX_CHANNEL_NAME)]
		private byte[] m_utf8Bytes;

		public static Utf8Marshaled_IC_MAX_CHANNEL_NAME Create(string argValue)
		{
			return new Utf8Marshaled_IC_MAX_CHANNEL_NAME { Value = argValue };
		}

		/// <summary>
		/// The text up to the first zero byte; at most IC_MAX_CHANNEL_NAME - 1 bytes are stored.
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
				var bytes = new byte[IC_MAX_CHANNEL_NAME];
				if (!string.IsNullOrEmpty(value))
				{
					var encoded = Encoding.UTF8.GetBytes(value);
					Array.Copy(encoded, bytes, Math.Min(encoded.Length, IC_MAX_CHANNEL_NAME - 1));
				}
				m_utf8Bytes = bytes;
			}
		}

		public override string ToString() => Value;
	}
}
