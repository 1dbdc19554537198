/*
 * Declares kernel32 calls that get the calling thread's pseudo handle and switch that thread into
 * or out of background processing mode.
 */
using System;
using System.Runtime.InteropServices;

namespace ALLATO.Common.Win32
{
    /// <summary>
    /// The kernel32 thread functions the background-priority helper calls.
    /// </summary>
    public static class Kernel32
    {
        public enum ThreadPriority
        {
            THREAD_MODE_BACKGROUND_BEGIN = 0x00010000,
            THREAD_MODE_BACKGROUND_END = 0x00020000,
        }

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentThread();

        /// <summary>
        /// With SetLastError set, Marshal.GetLastWin32Error can report the cause after a false
        /// return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetThreadPriority(IntPtr hThread, ThreadPriority nPriority);
    }
}
