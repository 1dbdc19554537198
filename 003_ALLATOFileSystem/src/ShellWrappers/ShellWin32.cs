using System;
using ALLATO.FileSystem.ShellWrappers;
using System.Drawing.Imaging;
using System.Windows;
using Microsoft.Win32;

namespace ALLATO.FileSystem.ShellWrappers
{
    /// <summary>
    /// Values are passed to the shell as is and must match its SHGDN constants.
    /// </summary>
    [Flags]
    internal enum SHGDN : uint
    {
        SHGDN_NORMAL = 0x00000000,
        SHGDN_INFOLDER = 0x00000001,
        SHGDN_FOREDITING = 0x00001000,
        SHGDN_FORADDRESSBAR = 0x00004000,
        SHGDN_FORPARSING = 0x00008000
    }

    /// <summary>
    /// Masks such as SFGAO_CAPABILITYMASK cover several bits; compare with (value &amp; flag) ==
    /// flag and not with equality.
    /// </summary>
    [Flags]
    internal enum SFGAO : uint
    {
        SFGAO_CANCOPY = 0x00000001,
        SFGAO_CANMOVE = 0x00000002,
        SFGAO_CANDELETE = 0x00000020,
        SFGAO_CANLINK = 0x00000004,
        SFGAO_STORAGE = 0x00000008,
        SFGAO_CANRENAME = 0x00000010,
        SFGAO_HASPROPSHEET = 0x00000040,
        SFGAO_DROPTARGET = 0x00000100,
        SFGAO_CAPABILITYMASK = 0x00000177,
        SFGAO_ENCRYPTED = 0x00002000,
        SFGAO_ISSLOW = 0x00004000,
        SFGAO_GHOSTED = 0x00008000,
        SFGAO_LINK = 0x00010000,
        SFGAO_SHARE = 0x00020000,
        SFGAO_READONLY = 0x00040000,
        SFGAO_HIDDEN = 0x00080000,
        /// <summary>
        /// Asking the shell for some of these bits can be slower than asking for others.
        /// </summary>
        SFGAO_DISPLAYATTRMASK = 0x000FC000,
        SFGAO_FILESYSANCESTOR = 0x10000000,
        SFGAO_FOLDER = 0x20000000,
        SFGAO_FILESYSTEM = 0x40000000,
        /// <summary>
        /// Top bit of the uint; the enum has to stay unsigned to hold it.
        /// </summary>
        SFGAO_HASSUBFOLDER = 0x80000000,
        SFGAO_VALIDATE = 0x01000000,
        SFGAO_REMOVABLE = 0x02000000,
        SFGAO_COMPRESSED = 0x04000000,
        SFGAO_BROWSABLE = 0x08000000,
        SFGAO_NONENUMERATED = 0x00100000,
        SFGAO_NEWCONTENT = 0x00200000,
        SFGAO_STREAM = 0x00400000,
        SFGAO_STORAGEANCESTOR = 0x00800000,
        SFGAO_STORAGECAPMASK = 0x70C50008,
        SFGAO_SYSTEM = 0x00001000
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/shlobj_core/ne-shlobj_core-shcontf
    [Flags]
    internal enum SHCONTF : int
    {
        SHCONTF_FOLDERS = 0x0020,
        SHCONTF_NONFOLDERS = 0x0040,
        SHCONTF_INCLUDEHIDDEN = 0x0080,
        SHCONTF_INIT_ON_FIRST_NEXT = 0x0100,
        SHCONTF_NETPRINTERSRCH = 0x0200,
        SHCONTF_SHAREABLE = 0x0400,
        SHCONTF_STORAGE = 0x0800,
        SHCONTF_FASTITEMS = 0x2000,
        SHCONTF_FLATLIST = 0x4000,
        SHCONTF_ENABLE_ASYNC = 0x8000
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/shlobj_core/ne-shlobj_core-shcnef
    [Flags]
    internal enum SHCNRF : uint
    {
        INTERRUPTLEVEL = 0x0001,
        SHELLLEVEL = 0x0002,
        RECURSIVEINTERRUPT = 0x1000,
        NEWDELIVERY = 0x8000
    }

    //http://msdn.microsoft.com/en-us/library/windows/desktop/bb762584(v=vs.85).aspx
    [Flags]
    internal enum SHCNE : uint
    {
        SHCNE_RENAMEITEM = 0x00000001,
        SHCNE_CREATE = 0x00000002,
        SHCNE_DELETE = 0x00000004,
        SHCNE_MKDIR = 0x00000008,
        SHCNE_RMDIR = 0x00000010,
        SHCNE_MEDIAINSERTED = 0x00000020,
        SHCNE_MEDIAREMOVED = 0x00000040,
        SHCNE_DRIVEREMOVED = 0x00000080,
        SHCNE_DRIVEADD = 0x00000100,
        SHCNE_NETSHARE = 0x00000200,
        SHCNE_NETUNSHARE = 0x00000400,
        SHCNE_ATTRIBUTES = 0x00000800,
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_UPDATEITEM = 0x00002000,
        SHCNE_SERVERDISCONNECT = 0x00004000,
        SHCNE_UPDATEIMAGE = 0x00008000,
        SHCNE_DRIVEADDGUI = 0x00010000,
        SHCNE_RENAMEFOLDER = 0x00020000,
        SHCNE_FREESPACE = 0x00040000,
        SHCNE_EXTENDED_EVENT = 0x04000000,
        SHCNE_ASSOCCHANGED = 0x08000000,
        SHCNE_DISKEVENTS = 0x0002381F,
        SHCNE_GLOBALEVENTS = 0x0C0581E0,
        /// <summary>
        /// A bitmask that notifies the system of all events. Use with caution: it can generate extremely large volumes of system events, potentially impacting performance.
        /// </summary>
        SHCNE_ALLEVENTS = 0x7FFFFFFF,
        /// <summary>
        /// Outside SHCNE_ALLEVENTS; it needs the unsigned underlying type.
        /// </summary>
        SHCNE_INTERRUPT = 0x80000000
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/imagelist/nf-imagelist-imagelist_draw
    // https://learn.microsoft.com/en-us/windows/win32/api/win32_shell/ne-win32_shell-sichintf
    [Flags]
    public enum SHImageDrawingType : uint
    {
        // ILD_ flags
        ILD_NORMAL = 0x00000000,                // Draws the image using the background color for the image list or the color specified by rgbBk. If the background color is the CLR_NONE value, the image is drawn transparently using the mask.
        ILD_TRANSPARENT = 0x00000001,           // Deprecated. Use ILD_NORMAL which draws the image transparently using the mask.
        ILD_MASK = 0x00000010,                  // Draw the mask
        ILD_IMAGE = 0x00000020,                 // Draw the image
        ILD_ROP = 0x00000040,                   // Reserved. Not used
        ILD_BLEND25 = 0x00000002,               // Blends the image with 25% of the highlight color
        ILD_BLEND50 = 0x00000004,               // Blends the image with 50% of the highlight color
        ILD_OVERLAYMASK = 0x00000F00,           // GetOverlayIndex pass value as ILD_OVERLAYMASK.
        ILD_PRESERVEALPHA = 0x00001000,         // This preserves the alpha channel in dest. Version 6.1.8400.0 & Win 8.1 SDK bits; comctrl32.dll version 6.0.5857.0
        ILD_SCALE = 0x00002000,                 // This causes the image to be scaled to cx, cy instead of being clipped. Version 6.1.8400.0 & Win 8.1 SDK bits; comctrl32.dll version 6.0.5857.0
        ILD_DPISCALE = 0x00004000,              // This scales the image to the current DPI of the display. Version 6.1.8400.0 & Win 8.1 SDK bits; comctrl32.dll version 6.0.6000.16386
        ILD_SELECTED = 0x00000004,
        ILD_FOCUS = 0x00000002,
        ILD_BLEND = 0x00000004,

        // ILS_ flags
        ILS_NORMAL = 0x00000000,                // The image is drawn in its normal colors.
        ILS_GLOW = 0x00000001,                  // The image is drawn using colors that are brighter than the normal image.
        ILS_SHADOW = 0x00000002,                // The image is drawn using darker colors than the normal image.
        ILS_SATURATE = 0x00000004,              // The image is drawn with maximum saturation.
        ILS_ALPHA = 0x00000008                  // The image is drawn using the alpha channel, if one is present. If no alpha channel is present, this value has no effect.
    }

    [Flags]
    internal enum IExtractIconInputFlags : int
    {
        GIL_OPENICON = 0x0001,
        GIL_FORSHELL = 0x0002,
        GIL_ASYNC = 0x0020,
        GIL_DEFAULTICON = 0x0040,
        GIL_FORSHORTCUT = 0x0080,
    }

    [Flags]
    internal enum SICHINTF : uint
    {
        SICHINT_DISPLAY = 0x00000000,
        SICHINT_ALLFIELDS = 0x80000000,
        SICHINT_CANONICAL = 0x10000000,
        SICHINT_TEST_FILESYSPATH_IF_NOT_EQUAL = 0x20000000,
    }
}
