/*
 * Holds a pointer to a native ImageCore string, frees it through ICS_Release when the handle is
 * disposed or finalized, and reads it in ToString as a null-terminated ANSI string.
 */
namespace ALLATO.Common.ImageCore
{
    #region Using
    using System.Runtime.InteropServices;
    using System.Reflection;
    using System.Security.Permissions;
    using Microsoft.Win32.SafeHandles;
    #endregion

    /// <summary>
    /// A SafeHandle for ImageCore strings.
    /// </summary>
    [Obfuscation (Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [SecurityPermission (SecurityAction.Demand, UnmanagedCode = true)]
    public class ImageCoreStringHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Interop marshalling can create instances through this private parameterless constructor,
        /// and passing true makes the handle own the string and free it.
        /// </summary>
        private ImageCoreStringHandle ()
            : base (true)
        {
        }

        protected override bool ReleaseHandle ()
        {
            ImgCore.ImgCoreDll.ICS_Release (handle);
            return true;
        }

        public override string ToString ()
        {
            return Marshal.PtrToStringAnsi (handle);
        }
    }
}
