using System;
using System.Runtime.InteropServices;

namespace ALLATO.Common.Win32
{
    /// <summary>
    /// Shell types that the shell folder interface passes.
    /// </summary>
    public static class ShellApi
    {
        /// <summary>
        /// Attributes of shell items, as IShellFolder.GetAttributesOf reports them.
        /// </summary>
        [Flags]
        public enum SFGAO : uint
        {
            CANCOPY = 0x00000001,
            CANMOVE = 0x00000002,
            CANLINK = 0x00000004,
            CANRENAME = 0x00000010,
            CANDELETE = 0x00000020,
            HASPROPSHEET = 0x00000040,
            LINK = 0x00010000,
            SHARE = 0x00020000,
            READONLY = 0x00040000,
            HIDDEN = 0x00080000,
            FILESYSANCESTOR = 0x10000000,
            FOLDER = 0x20000000,
            FILESYSTEM = 0x40000000,
            HASSUBFOLDER = 0x80000000,
        }

        /// <summary>
        /// A display name as IShellFolder.GetDisplayNameOf returns it: uType says which of the
        /// overlaid fields holds it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 264)]
        public struct STRRET
        {
            [FieldOffset(0)]
            public uint uType;
            [FieldOffset(4)]
            public IntPtr pOleStr;
            [FieldOffset(4)]
            public uint uOffset;
        }
    }
}
