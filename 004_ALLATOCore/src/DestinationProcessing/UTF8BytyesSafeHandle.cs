using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace ALLATO.Core.DestinationProcessing
{
    // When passing a plain UTF8Marshaled string, the .Net marshaling defaults to using a releasing method of CoTaskMemFree
    // (instead of Marshal.FreeHGlobal) which causes an access violation in Native Code since we don't allocate with that method we don't have
    // a corresponding CoTaskMemAlloc

    public class UTF8BytyesSafeHandle : SafeHandle
    {
        /// <summary>
        /// Copies the string as UTF-8 with a trailing zero byte into memory from AllocHGlobal, so
        /// native code gets a null-terminated string.
        /// </summary>
        public UTF8BytyesSafeHandle(string str) : base(System.IntPtr.Zero, true)
        {
            byte[] bts = Encoding.UTF8.GetBytes(str + "\0");

            handle = Marshal.AllocHGlobal(bts.Length);

            Marshal.Copy(bts, 0, handle, bts.Length);
        }

        protected override bool ReleaseHandle()
        {
            // Freed with FreeHGlobal to match the allocation; a different release routine would
            // not match this memory.
            Marshal.FreeHGlobal(handle);
            handle = System.IntPtr.Zero;
            return true;
        }

        public override bool IsInvalid => handle == System.IntPtr.Zero;
    }
}
