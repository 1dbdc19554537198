using System;
using System.Runtime.InteropServices;

namespace ALLATO.Common.Win32
{
    #region COM for IShellFolder

    /// <summary>
    /// For ComImport interfaces the method order must match the native vtable order after IUnknown.
    /// Reordering or removing a method calls the wrong slot.
    /// </summary>
    [ComImport]
    [Guid("000214F2-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumIDList
    {
        /// <summary>
        /// PreserveSig returns the HRESULT, because S_FALSE (1) signals that fewer items were
        /// fetched and is not an error. A single ref IntPtr holds only one item, so celt should be
        /// 1.
        /// </summary>
        [PreserveSig] int Next(int celt, ref IntPtr rgelt, out int pceltFetched);
        /// <summary>
        /// Without PreserveSig, a failing HRESULT is thrown as an exception.
        /// </summary>
        void Skip(int celt);
        void Reset();
        void Clone(ref IEnumIDList ppenum);
    }

    [ComImport]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellOverlayIdentifier
    {
        /// <summary>
        /// S_OK and S_FALSE are both success codes. PreserveSig keeps them apart instead of mapping
        /// both to a normal return.
        /// </summary>
        [PreserveSig]
        int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string pwszPath, [MarshalAs(UnmanagedType.U4)] int dwAttrib);
        /// <summary>
        /// The shell passes its own buffer of cchMax characters, and the icon path is written into it.
        /// </summary>
        void GetOverlayInfo(IntPtr pwszIconFile, int cchMax, out int pIndex, [MarshalAs(UnmanagedType.U4)] out ISIOI pdwFlags);
        void GetPriority(out int pPriority);
    }

    [ComImport]
    [Guid("000214eb-0000-0000-c000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.CLSCompliant(false)]
    public interface IExtractIcon
    {
        /// <summary>
        /// LPStr marshals the StringBuilder as ANSI text. Its capacity should be at least cchMax.
        /// </summary>
        [PreserveSig]
        uint GetIconLocation(int uFlags, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder szIconFile, int cchMax, ref int piIndex, out IExtractIconOutputFlags pwFlags);
        [PreserveSig]
        uint Extract([MarshalAs(UnmanagedType.LPStr)] String pszFile, uint nIconIndex, ref IntPtr phiconLarge, ref IntPtr phiconSmall, uint nIconSize);
    }

    /// <summary>
    /// Bit values, combined with OR to form uFlags.
    /// </summary>
    public enum IExtractIconInputFlags
    {
        GIL_OPENICON = 0x0001,      // allows containers to specify an "open" look for the icon
        GIL_FORSHELL = 0x0002,      // icon is to be displayed in a ShellFolder
        GIL_ASYNC = 0x0020,    // this is an async extract, return E_PENDING
        GIL_DEFAULTICON = 0x0040,    // get the default icon location if the final one takes too long to get
        GIL_FORSHORTCUT = 0x0080,    // the icon is for a shortcut overlay
    }

    /// <summary>
    /// Bit values returned in pwFlags. Test each one with bitwise AND.
    /// </summary>
    public enum IExtractIconOutputFlags
    {
        GIL_SIMULATEDOC = 0x0001,    // simulate this document icon for this
        GIL_PERINSTANCE = 0x0002,    // icons from this class are per instance (each file has its own)
        GIL_PERCLASS = 0x0004,    // icons from this class per class (shared for all files of this type)
        GIL_NOTFILENAME = 0x0008,    // location is not a filename, must call ::ExtractIcon
        GIL_DONTCACHE = 0x0010,    // this icon should not be cached
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    [System.CLSCompliant(false)]
    public interface IShellFolder
    {
        [PreserveSig]
        int ParseDisplayName([In] IntPtr hwnd, [In] IntPtr pbc, [In, MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, [Out] uint pchEaten, out IntPtr ppidl, [In, Out] ref uint pdwAttributes);

        [PreserveSig]
        int EnumObjects(IntPtr hwnd, int grfFlags, out IEnumIDList ppenumIDList);

        [PreserveSig]
        int BindToObject(SafeHandle pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);

        [PreserveSig]
        int CompareIDs([In] int lParam, [In] SafeHandle pidl1, [In] SafeHandle pidl2);

        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// cidl must equal the number of entries in apidl.
        /// </summary>
        [PreserveSig]
        int GetAttributesOf(uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, [In, Out] ref ShellApi.SFGAO rgfInOut);

        /// <summary>
        /// Returned as uint, so failure HRESULTs appear as values of 0x80000000 or more rather than
        /// as negative numbers.
        /// </summary>
        [PreserveSig]
        uint GetUIObjectOf(IntPtr hwndOwner, int cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, [In] ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

        [PreserveSig]
        int GetDisplayNameOf(SafeHandle pidl, uint uFlags, out ShellApi.STRRET pName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
    }

    /// <summary>
    /// Memory obtained from this allocator must be released with Free on the same allocator.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000002-0000-0000-C000-000000000046")]
    [System.CLSCompliant(false)]
    public interface IMalloc
    {
        /// <summary>
        ///   Allocates <paramref name="cb" /> bytes of memory for an object. Upon successful
        ///   completion, returns the address of the allocated memory block; otherwise, returns
        ///   NULL.
        /// </summary>
        /// <returns>If success, pointer to the allocated block, otherwise, NULL.</returns>
        [PreserveSig]
        IntPtr Alloc(uint cb);

        /// <summary>
        ///   Changes the size of a previously allocated block of memory, copying the contents of the
        ///   previously allocated memory block into a newly allocated block, then freeing the old
        ///   one.
        /// </summary>
        /// <param name="pv">The allocated memory block to modify.</param>
        /// <param name="cb">Size of the block to allocate in bytes.</param>
        /// <returns>
        ///   The address of the reallocated memory block. May not be the same as the original
        ///   block.
        /// </returns>
        [PreserveSig]
        IntPtr Realloc(IntPtr pv, uint cb);

        /// <summary>
        ///   Frees a previously allocated block of memory.
        /// </summary>
        /// <param name="pv">
        ///   The memory block to free. This parameter can be <see langword="null" />. If pv is
        ///   NULL, the call is ignored.
        /// </param>
        [PreserveSig]
        void Free(IntPtr pv);

        /// <summary>
        ///   <para>
        ///     Returns the size, in bytes, of a memory block allocated previously by using the
        ///     <see>
        ///       <cref>IMalloc.Alloc</cref>
        ///     </see>
        ///     or
        ///     <see>
        ///       <cref>IMalloc.Realloc</cref>
        ///     </see>
        ///     methods.
        ///   </para>
        ///   <para>
        ///     It is the caller's responsibility to make sure that the memory block is indeed valid
        ///     and owned by the present <see>
        ///       <cref>IMalloc</cref>
        ///     </see>
        ///     implementation.
        ///   </para>
        /// </summary>
        /// <param name="pv">
        ///   The memory block for which the size will be determined. Cannot be <see langword="null" />.
        /// </param>
        /// <returns>
        ///   The size of the block in bytes. If an error occurs, the return value is -1.
        /// </returns>
        [PreserveSig]
        uint GetSize(IntPtr pv);

        /// <summary>
        ///   <para>
        ///     Determines whether the specified <see>
        ///       <cref>Allocator</cref>
        ///     </see>
        ///     allocated the specified block of memory.
        ///   </para>
        /// </summary>
        /// <param name="pv">
        ///   Address of the memory block to check. This parameter can be <see langword="null" />.
        /// </param>
        /// <returns>
        ///   When <paramref name="pv" /> is <see langword="null" />, return value is 0. For
        ///   other values of <paramref name="pv" />, return values are:
        ///   <para>- 1 - The block was allocated by the specified allocator.</para>
        ///   <para>
        ///     - -1 - The block was not allocated by the specified allocator, or the allocator does
        ///     not support this method.
        ///   </para>
        /// </returns>
        [PreserveSig]
        short DidAlloc(IntPtr pv);

        /// <summary>
        ///   Minimizes the heap by releasing as much memory to the operating system as possible and
        ///   performing other heap cleanup tasks.
        /// </summary>
        [PreserveSig]
        void HeapMinimize();

    }

    /// <summary>
    /// Bits returned by GetOverlayInfo that say which output, the icon file or the index, is filled
    /// in. Both may be set.
    /// </summary>
    internal enum ISIOI
    {
        ISIOI_ICONFILE = 0x00000001,
        ISIOI_ICONINDEX = 0x00000002
    }

    #endregion
}
