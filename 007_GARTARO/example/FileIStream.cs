using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WicHostExample
{
	/// <summary>
	/// A COM stream over a file, as the Windows Imaging Component hands one to a codec.
	/// </summary>
	internal sealed class FileIStream : IStream, IDisposable
	{
		private readonly FileStream m_file;

		public FileIStream(string argPath)
		{
			m_file = File.OpenRead(argPath);
		}

		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			int read = m_file.Read(pv, 0, Math.Min(cb, pv.Length));
			if (pcbRead != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbRead, read);
			}
		}

		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			long position = m_file.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != IntPtr.Zero)
			{
				Marshal.WriteInt64(plibNewPosition, position);
			}
		}

		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { cbSize = m_file.Length, type = 2, pwcsName = m_file.Name };
		}

		public void Write(byte[] pv, int cb, IntPtr pcbWritten) => throw new COMException("Read only", unchecked((int)0x80030005));

		public void SetSize(long libNewSize) => throw new COMException("Read only", unchecked((int)0x80030005));

		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();

		public void Commit(int grfCommitFlags)
		{
		}

		public void Revert()
		{
		}

		public void LockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();

		public void UnlockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();

		public void Clone(out IStream ppstm) => throw new NotSupportedException();

		public void Dispose() => m_file.Dispose();
	}
}
