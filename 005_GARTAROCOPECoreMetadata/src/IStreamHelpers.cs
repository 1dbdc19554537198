using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace GARTARO.COPE.Core
{
    /// <summary>
    /// Seek and Read on a COM stream with the results a .NET stream gives.
    /// </summary>
    public static class IStreamHelpers
    {
        /// <summary>
        /// Returns the new position.
        /// </summary>
        public static long Seek(IStream argStream, long argOffset, SeekOrigin argOrigin)
        {
            IntPtr position = Marshal.AllocCoTaskMem(sizeof(long));
            try
            {
                argStream.Seek(argOffset, (int)argOrigin, position);
                return Marshal.ReadInt64(position);
            }
            finally
            {
                Marshal.FreeCoTaskMem(position);
            }
        }

        /// <summary>
        /// Reads up to the buffer's length from the current position; returns the number of bytes read.
        /// </summary>
        public static int Read(IStream argStream, byte[] argBuffer)
        {
            IntPtr count = Marshal.AllocCoTaskMem(sizeof(int));
            try
            {
                argStream.Read(argBuffer, argBuffer.Length, count);
                return Marshal.ReadInt32(count);
            }
            finally
            {
                Marshal.FreeCoTaskMem(count);
            }
        }
    }
}
