/*
 * Declares the interop surface for loading images through the Windows Imaging Component and for
 * the shell thumbnail interface: interface IDs, ComImport interface declarations, the PROPVARIANT
 * layout that metadata readers fill, storage access flags and error helpers. Callers get one
 * shared factory from GetImagingFactory and create a decoder from a path or IStream. From the
 * decoder they go to a frame and then to its pixels, or to a metadata reader and then to
 * PROPVARIANT values. A failed HRESULT from any of these calls comes back as a COMException
 * through the default interop signature, and WICException turns it into a readable WIC error name.
 * The cached factory is static state shared by every caller, and nothing here clears it once it is
 * created.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using System.IO;

namespace GARTARO.WICCODEC.CODEC
{
    /// <summary>
    /// ComVisible(false) keeps this helper class out of COM exposure; it is meant to be called from
    /// managed code.
    /// </summary>
    [ComVisible(false)]
    public static class NativeMethods
    {
        /// <summary>
        /// Interface IDs in string form. IInitializeWithFileGuid, IInitializeWithStreamGuid and
        /// IThumbnailProviderGuid repeat the values in the Guid attributes of the matching
        /// declarations below, so a change must be made in both places.
        /// </summary>
        internal static readonly Guid IPreviewHandlerGuid = new Guid("8895b1c6-b41f-4c1c-a562-0d564250836f");
        internal static readonly Guid IThumbnailProviderGuid = new Guid("e357fccd-a995-4576-b01f-234630154e96");
        internal static readonly Guid IInitializeWithFileGuid = new Guid("b7d14566-0509-4cce-a71f-0a554233bd9b");
        internal static readonly Guid IInitializeWithStreamGuid = new Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f");
        internal static readonly Guid IInitializeWithItemGuid = new Guid("7f73be3f-fb79-493c-a6c7-7ee14e245841");
        internal static readonly Guid IMarshalGuid = new Guid("00000003-0000-0000-c000-000000000046");

        /// <summary>
        /// Class identifiers for activation; CLSID_WICImagingFactory is the one GetImagingFactory
        /// passes to Type.GetTypeFromCLSID.
        /// </summary>
        public static readonly Guid CLSID_TiffContainer = new Guid("163bcc30-e2e9-4f0b-961d-a3e9fdb788a3");
        public static readonly Guid CLSID_WICImagingFactory = new Guid("cacaf262-9370-4615-a13b-9f5539da4c0a");

        #region WIC Static GUID's
        /// <summary>
        /// Built with the Guid(uint, ushort, ushort, bytes) constructor; the two formats differ
        /// only in the last byte (0x0e against 0x0c). Pass them by ref to CreateBitmap or
        /// CreateBitmapFromMemory, or convert them with WICPixelFormatGUIDFromGuid for the WIC
        /// interop struct.
        /// </summary>
        public static readonly Guid GUID_WICPixelFormat32bppBGR = new Guid(0x6fddc324, 0x4e03, 0x4bfe, 0xb1, 0x85, 0x3d, 0x77, 0x76, 0x8d, 0xc9, 0x0e);
        public static readonly Guid GUID_WICPixelFormat24bppBGR = new Guid(0x6fddc324, 0x4e03, 0x4bfe, 0xb1, 0x85, 0x3d, 0x77, 0x76, 0x8d, 0xc9, 0x0c);
        #endregion

        #region Memory Helpers
        /// <summary>
        /// RtlMoveMemory copies Length bytes from Source to Destination and, unlike a plain memcpy,
        /// allows the ranges to overlap. Both pointers must stay valid for the whole length, for
        /// example 400 bytes for one 100-pixel 32bpp row.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
        #endregion

        #region Error Management
        /// <summary>
        /// Declared as long, so the value stays positive (2147549183), while COMException.ErrorCode
        /// reports the same bits as a negative int; cast one side before comparing the two.
        /// </summary>
        public const long E_UNEXPECTED = 0x8000ffff;

        /// <summary>
        /// The uint-to-int cast keeps the bit pattern, so 0x88982F44 becomes ErrorCode -2003291324.
        /// When such an exception leaves a method called through COM, the runtime returns that code
        /// as the HRESULT.
        /// </summary>
        internal static void ThrowComException(string message, uint code)
        {
            throw new COMException(message, (int)code);
        }

        /// <summary>
        /// Wraps a COMException from a WIC call: the original becomes InnerException, and the
        /// message becomes the WIC error name looked up from its HRESULT.
        /// </summary>
        public class WICException : Exception
        {
            /// <summary>
            /// ErrorForCode runs while the base constructor's arguments are evaluated. An HRESULT
            /// missing from the table therefore throws KeyNotFoundException here, and no
            /// WICException is produced.
            /// </summary>
            public WICException(COMException exc) : base(ErrorForCode(exc.ErrorCode), exc) { }

            /// <summary>
            /// Keys are uint so they can be written as the 0x8898… literals. One entry uses the
            /// WINCODEC_ERR_CODECNOTHUMBNAIL const declared further down, which is valid because a
            /// const is fixed at compile time regardless of declaration order.
            /// </summary>
            private static Dictionary<uint, string> s_WICErrorLUT = new Dictionary<uint, string>()
            {
                {0x88982F04, "WRONGSTATE"},
                {0x88982F05, "VALUEOUTOFRANGE"},
                {0x88982F07, "UNKNOWNIMAGEFORMAT"},
                {0x88982F0B, "UNSUPPORTEDVERSION"},
                {0x88982F0C, "NOTINITIALIZED"},
                {0x88982F0D, "ALREADYLOCKED"},
                {0x88982F40, "PROPERTYNOTFOUND"},
                {0x88982F41, "PROPERTYNOTSUPPORTED"},
                {0x88982F42, "PROPERTYSIZE"},
                {0x88982F43, "CODECPRESENT"},
                {WINCODEC_ERR_CODECNOTHUMBNAIL, "CODECNOTHUMBNAIL"},
                {0x88982F45, "PALETTEUNAVAILABLE"},
                {0x88982F46, "CODECTOOMANYSCANLINES"},
                {0x88982F48, "INTERNALERROR"},
                {0x88982F49, "SOURCERECTDOESNOTMATCHDIMENSIONS"},
                {0x88982F50, "COMPONENTNOTFOUND"},
                {0x88982F51, "IMAGESIZEOUTOFRANGE"},
                {0x88982F52, "TOOMUCHMETADATA"},
                {0x88982F60, "BADIMAGE"},
                {0x88982F61, "BADHEADER"},
                {0x88982F62, "FRAMEMISSING"},
                {0x88982F63, "BADMETADATAHEADER"},
                {0x88982F70, "BADSTREAMDATA"},
                {0x88982F71, "STREAMWRITE"},
                {0x88982F72, "STREAMREAD"},
                {0x88982F73, "STREAMNOTAVAILABLE"},
                {0x88982F80, "UNSUPPORTEDPIXELFORMAT"},
                {0x88982F81, "UNSUPPORTEDOPERATION"},
                {0x88982F8A, "INVALIDREGISTRATION"},
                {0x88982F8B, "COMPONENTINITIALIZEFAILURE"},
                {0x88982F8C, "INSUFFICIENTBUFFER"},
                {0x88982F8D, "DUPLICATEMETADATAPRESENT"},
                {0x88982F8E, "PROPERTYUNEXPECTEDTYPE"},
                {0x88982F8F, "UNEXPECTEDSIZE"},
                {0x88982F90, "INVALIDQUERYREQUEST"},
                {0x88982F91, "UNEXPECTEDMETADATATYPE"},
                {0x88982F92, "REQUESTONLYVALIDATMETADATAROOT"},
                {0x88982F93, "INVALIDQUERYCHARACTER"}
            };


            /// <summary>
            /// Casts the signed ErrorCode back to uint to match the keys. For example, -2003291324
            /// becomes 0x88982F44 and yields "WIC Error: CODECNOTHUMBNAIL"; a code not in the table
            /// makes the dictionary indexer throw.
            /// </summary>
            public static string ErrorForCode(int code)
            {
                return "WIC Error: " + s_WICErrorLUT[(uint)code];
            }
        }

        /// <summary>
        /// HRESULTs held as unsigned values, so E_FAIL can go to ThrowComException after a cast
        /// from the enum to uint.
        /// </summary>
        public enum HRESULTS : uint
        {
            E_FAIL = 0x80004005,
        }

        //From WinError.h
        public const uint WINCODEC_ERR_CODECNOTHUMBNAIL = 0x88982F44;

        #endregion

        #region File Helpers
        /// <summary>
        /// Explicit values 0, 1 and 2 keep each member's number fixed even if the members are
        /// reordered.
        /// </summary>
        public enum ThumbnailAlphaType
        {
            Unknown = 0,
            NoAlphaChannel = 1,
            HasAlphaChannel = 2
        }
        #endregion

        #region IInitializeWithFile
        //See PreviewHander Docs
        //http://msdn.microsoft.com/en-us/library/cc144144%28VS.85%29.aspx

        //It also helps to understand this:
        //https://msdn.microsoft.com/en-us/library/windows/desktop/ee719083(v=vs.85).aspx
        [ComImport]
        [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IInitializeWithFile
        {
            /// <summary>
            /// The path arrives as a UTF-16 string marshalled through LPWStr; fileMode carries
            /// AccessModes flags, where plain Read is 0.
            /// </summary>
            void Initialize([MarshalAs(UnmanagedType.LPWStr)] string filePath,
                                   AccessModes fileMode);
        }

        /// <summary>
        /// SetSite hands the object its host site as a raw IUnknown. GetSite asks for that site by
        /// interface ID and returns it as an object that the caller casts to the needed interface.
        /// </summary>
        [ComImport]
        [Guid("fc4801a3-2ba9-11cf-a229-00aa003d7352")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IObjectWithSite
        {
            void SetSite([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);
            void GetSite(ref Guid riid,
                    [MarshalAs(UnmanagedType.IUnknown)] out object ppvSite);
        }

        [ComImport]
        [Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IInitializeWithStream
        {
            /// <summary>
            /// Stream counterpart of IInitializeWithFile; the COM IStream received here has the
            /// type that CreateDecoderFromStream and IWICBitmapDecoder.Initialize accept.
            /// </summary>
            void Initialize(IStream stream, AccessModes fileMode);
        }

        /// <summary>
        /// The PROPVARIANT value types the metadata readers set, with the values of the framework's VarEnum.
        /// </summary>
        public enum VarEnum : ushort
        {
            /// <summary>
            /// Each member copies the framework's value so the two stay equal. The ushort type lets
            /// them be compared directly with PROPVARIANT.vt; for example, a VT_VECTOR | VT_UI1
            /// value reads as 0x1011.
            /// </summary>
            VT_I4 = System.Runtime.InteropServices.VarEnum.VT_I4,
            VT_I8 = System.Runtime.InteropServices.VarEnum.VT_I8,
            VT_LPWSTR = System.Runtime.InteropServices.VarEnum.VT_LPWSTR,
            VT_UI1 = System.Runtime.InteropServices.VarEnum.VT_UI1,
            VT_UI2 = System.Runtime.InteropServices.VarEnum.VT_UI2,
            VT_UI4 = System.Runtime.InteropServices.VarEnum.VT_UI4,
            VT_UI8 = System.Runtime.InteropServices.VarEnum.VT_UI8,
            VT_VECTOR = System.Runtime.InteropServices.VarEnum.VT_VECTOR
        }

        //http://msdn.microsoft.com/en-us/magazine/cc163899.aspx
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        public struct CVector
        {
            /// <summary>
            /// Counted array for the vector PROPVARIANT members: cElems is the element count and
            /// pElems points to the first element. The explicit offsets fix the pointer at byte 4
            /// of an 8-byte struct.
            /// </summary>
            [FieldOffset(0)]
            public uint cElems;

            [FieldOffset(4)]
            public IntPtr pElems;
        }

        //http://msdn.microsoft.com/en-us/library/aa380072(v=vs.85).aspx
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public struct PROPVARIANT
        {
            //Common Properties
            [FieldOffset(0)]
            public ushort vt;

            /// <summary>
            /// The reserved words pad the header to 8 bytes, so every value member starts at offset
            /// 8.
            /// </summary>
            [FieldOffset(2)]
            public short wReserved1;

            [FieldOffset(4)]
            public short wReserved2;

            [FieldOffset(6)]
            public short wReserved3;

            /// <summary>
            /// Every value member from here on shares offset 8, like a native union. Only the
            /// member that matches vt holds meaningful data, and writing any one of them overwrites
            /// the others, including the string pointer.
            /// </summary>
            [FieldOffset(8)]
            public uint uintVal;

            //VT_LPWSTR Wide String
            [FieldOffset(8)]
            private IntPtr m_pwszValPtr;

            /// <summary>
            /// A zero pointer reads as String.Empty rather than null; otherwise the UTF-16 text is
            /// copied up to its terminator into a new managed string.
            /// </summary>
            public string pwszVal
            {
                get
                {
                    if (m_pwszValPtr == IntPtr.Zero)
                    {
                        return String.Empty;
                    }

                    return Marshal.PtrToStringUni(m_pwszValPtr);
                }

                // Frees any earlier non-zero pointer with FreeCoTaskMem before storing a new
                // CoTaskMem copy, so the struct owns that block. Setting a value overwrites the
                // numeric members that share offset 8. vt is left unchanged, so the caller sets
                // VT_LPWSTR itself. A null value leaves the pointer at zero, which then reads back
                // as String.Empty.
                set
                {
                    //Free the Old String If Need Be
                    if (m_pwszValPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(m_pwszValPtr);
                        m_pwszValPtr = IntPtr.Zero;
                    }

                    //Allocate and Set the New String
                    m_pwszValPtr = Marshal.StringToCoTaskMemUni(value);
                }
            }

            //VT_UI2
            [FieldOffset(8)]
            public ushort uiVal;

            //VT_VECTOR | VT_UI1
            [FieldOffset(8)]
            public NativeMethods.CVector cah;

            //VT_VECTOR | VT_UI2
            [FieldOffset(8)]
            public NativeMethods.CVector cauh;

            //VT_VECTOR | VT_CF
            [FieldOffset(8)]
            public NativeMethods.CVector cac;

            //VT_UI1
            [FieldOffset(8)]
            public byte cVal;

            //VT_I4
            [FieldOffset(8)]
            public Int32 lVal;

            //VT_UI4
            [FieldOffset(8)]
            public UInt32 ulVal;

            //VT_I8
            [FieldOffset(8)]
            public Int64 hVal;

            //VT_UI8
            [FieldOffset(8)]
            public UInt64 uhVal;

            //VT_VECTOR | VT_LPWSTR
            [FieldOffset(8)]
            public NativeMethods.CVector calpwstr;
        }

        /// <summary>
        /// Int-typed copy of the variant type codes, marked Flags so VT_VECTOR (0x1000) can be ORed
        /// with an element type. For example, VT_VECTOR | VT_LPWSTR is 0x101f, the type stored in
        /// calpwstr. Cast before comparing with the ushort vt.
        /// </summary>
        [Flags]
        public enum VARENUM
        {
            VT_I4 = 0x0003,
            VT_UI1 = 0x0011,
            VT_UI2 = 0x0012,
            VT_UI4 = 0x0013,
            VT_I8 = 0x0014,
            VT_UI8 = 0x0015,
            VT_LPWSTR = 0x001f,
            VT_VECTOR = 0x1000
        }
        #endregion

        #region Imaging API Utilities

        /// <summary>
        /// Uses the ToByteArray layout: bytes 0–3, 4–5 and 6–7 hold Data1, Data2 and Data3 in
        /// little-endian order, which BitConverter reads back on a little-endian machine, and bytes
        /// 8–15 form Data4 unchanged. For GUID_WICPixelFormat32bppBGR this gives Data1 0x6fddc324,
        /// Data2 0x4e03, Data3 0x4bfe and a Data4 ending in 0x0e.
        /// </summary>
        public static WIC.WICPixelFormatGUID WICPixelFormatGUIDFromGuid(Guid guid)
        {
            byte[] data = guid.ToByteArray();
            WIC.WICPixelFormatGUID format = new WIC.WICPixelFormatGUID();

            format.Data1 = BitConverter.ToUInt32(data, 0);
            format.Data2 = BitConverter.ToUInt16(data, 4);
            format.Data3 = BitConverter.ToUInt16(data, 6);
            // Array.Copy needs an existing destination, so Data4 gets a fresh 8-byte array, and
            // each call returns its own array.
            format.Data4 = new byte[8];
            Array.Copy(data, 8, format.Data4, 0, 8);

            return format;
        }
        #endregion

        #region Imaging API Interfaces and Enums
        /// <summary>
        /// Process-wide cache filled on the first GetImagingFactory call and never released here,
        /// so all callers share one COM object.
        /// </summary>
        private static NativeMethods.IWICImagingFactory s_wicImagingFactory = null;

        /// <summary>
        /// Activates the factory from its CLSID on the first call and returns that same instance
        /// afterwards. If CreateInstance throws, the field stays null and the next call tries
        /// again.
        /// </summary>
        public static IWICImagingFactory GetImagingFactory()
        {
            if (null == s_wicImagingFactory)
            {
                s_wicImagingFactory = (IWICImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_WICImagingFactory, true));
            }

            return s_wicImagingFactory;
        }

        /// <summary>
        /// Members follow the native vtable order, and the runtime calls them by slot. Inserting,
        /// removing or reordering one shifts every later call onto the wrong native function. With
        /// the default signature, a failed HRESULT throws COMException, and members marked [return:
        /// MarshalAs] return the native out parameter as their result.
        /// </summary>
        [ComImport]
        [Guid("EC5EC8A9-C395-4314-9C77-54D7A935FF70")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICImagingFactory
        {
            /// <summary>
            /// Returns the IWICBitmapDecoder declared in this class rather than the WIC one, so
            /// callers can use GetFrame and GetThumbnail exactly as declared below.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            IWICBitmapDecoder CreateDecoderFromFilename(
                [In, MarshalAs(UnmanagedType.LPWStr)] string wzFilename,
                [In] ref Guid pguidVendor,
                [In] UInt32 dwDesiredAccess,
                [In] WIC.WICDecodeOptions metadataOptions);

            /// <summary>
            /// Takes a COM IStream, such as the one IInitializeWithStream.Initialize receives.
            /// Unlike CreateDecoderFromFilename, it returns the WIC interop decoder type.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            WIC.IWICBitmapDecoder CreateDecoderFromStream(
                [In, MarshalAs(UnmanagedType.Interface)] IStream pIStream,
                [In] ref Guid pguidVendor,
                [In] WIC.WICDecodeOptions metadataOptions);

            [return: MarshalAs(UnmanagedType.Interface)]
            WIC.IWICBitmapDecoder CreateDecoderFromFileHandle(
                [In, ComAliasName("WIC.ULONG_PTR")] UInt32 hFile,
                [In] ref Guid pguidVendor,
                [In] WIC.WICDecodeOptions metadataOptions);

            /// <summary>
            /// The void members of this interface return their object through the out argument,
            /// while the hidden HRESULT becomes an exception on failure.
            /// </summary>
            void CreateComponentInfo(
                [In] ref Guid clsidComponent,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICComponentInfo ppIInfo);

            [return: MarshalAs(UnmanagedType.Interface)]
            WIC.IWICBitmapDecoder CreateDecoder(
                [In] ref Guid guidContainerFormat,
                [In] ref Guid pguidVendor);

            [return: MarshalAs(UnmanagedType.Interface)]
            WIC.IWICBitmapEncoder CreateEncoder(
                [In] ref Guid guidContainerFormat,
                [In] ref Guid pguidVendor);

            void CreatePalette(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICPalette ppIPalette);

            void CreateFormatConverter(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICFormatConverter ppIFormatConverter);

            void CreateBitmapScaler(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmapScaler ppIBitmapScaler);

            void CreateBitmapClipper(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmapClipper ppIBitmapClipper);

            void CreateBitmapFlipRotator(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmapFlipRotator ppIBitmapFlipRotator);

            void CreateStream(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICStream ppIWICStream);

            void CreateColorContext(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICColorContext ppIWICColorContext);

            void CreateColorTransformer(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICColorTransform ppIWICColorTransform);

            /// <summary>
            /// pixelFormat is passed by ref, and a static readonly Guid such as
            /// GUID_WICPixelFormat32bppBGR cannot be passed by ref outside a static constructor, so
            /// copy it into a local first.
            /// </summary>
            void CreateBitmap(
                [In] UInt32 uiWidth,
                [In] UInt32 uiHeight,
                [In, ComAliasName("WIC.REFWICPixelFormatGUID")] ref Guid pixelFormat,
                [In] WIC.WICBitmapCreateCacheOption option,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmap ppIBitmap);

            void CreateBitmapFromSource(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICBitmapSource pIBitmapSource,
                [In] WIC.WICBitmapCreateCacheOption option,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmap ppIBitmap);

            /// <summary>
            /// Copies the X, Y, Width × Height rectangle of the source into a new bitmap. For
            /// example, X 10, Y 20, Width 64, Height 64 keeps the 64 × 64 block that starts at
            /// column 10, row 20.
            /// </summary>
            void CreateBitmapFromSourceRect(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICBitmapSource pIBitmapSource,
                [In] UInt32 X,
                [In] UInt32 Y,
                [In] UInt32 Width,
                [In] UInt32 Height,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmap ppIBitmap);

            /// <summary>
            /// Reads caller memory laid out in rows of cbStride bytes, with cbBufferSize covering
            /// at least stride × height. A 100 × 50 image in 32bpp BGR (4 bytes per pixel) needs a
            /// stride of at least 400 and 20000 bytes.
            /// </summary>
            void CreateBitmapFromMemory(
                [In] UInt32 uiWidth,
                [In] UInt32 uiHeight,
                [In, ComAliasName("WIC.REFWICPixelFormatGUID")] ref Guid pixelFormat,
                [In] UInt32 cbStride,
                [In] UInt32 cbBufferSize,
                IntPtr pbBuffer,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmap ppIBitmap);

            void CreateBitmapFromHBITMAP(
                [In, ComAliasName("WIC.wireHBITMAP")] ref WIC._userHBITMAP hBitmap,
                [In, ComAliasName("WIC.wireHPALETTE")] ref WIC._userHPALETTE hPalette,
                [In] WIC.WICBitmapAlphaChannelOption options,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmap ppIBitmap);

            void CreateBitmapFromHICON(
                [In, ComAliasName("WIC.wireHICON")] ref WIC._RemotableHandle hIcon,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmap ppIBitmap);

            /// <summary>
            /// componentTypes and options are raw bit masks, passed unchanged to the native
            /// enumerator.
            /// </summary>
            void CreateComponentEnumerator(
                [In] UInt32 componentTypes,
                [In] UInt32 options,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IEnumUnknown ppIEnumUnknown);

            /// <summary>
            /// Both fast encoders work from an existing decoder or frame decoder, one per level,
            /// and return an IWICFastMetadataEncoder.
            /// </summary>
            void CreateFastMetadataEncoderFromDecoder(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICBitmapDecoder pIDecoder,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICFastMetadataEncoder ppIFastEncoder);

            void CreateFastMetadataEncoderFromFrameDecode(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICBitmapFrameDecode pIFrameDecoder,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICFastMetadataEncoder ppIFastEncoder);

            void CreateQueryWriter(
                [In] ref Guid guidMetadataFormat,
                [In] ref Guid pguidVendor,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICMetadataQueryWriter ppIQueryWriter);

            /// <summary>
            /// Builds a writer seeded from an existing query reader, so its metadata can be copied
            /// and then changed.
            /// </summary>
            void CreateQueryWriterFromReader(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICMetadataQueryReader pIQueryReader,
                [In] ref Guid pguidVendor,
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICMetadataQueryWriter ppIQueryWriter);
        }

        /// <summary>
        /// Storage mode flags. Direct, Read and FailIfThere are all 0, so they are the defaults
        /// reached by leaving bits clear, and HasFlag on them is always true; for example, Read |
        /// ShareDenyWrite is just 0x20. ShareDenyRead (0x30) contains the bits of ShareDenyWrite
        /// (0x20) and ShareExclusive (0x10), so compare the masked share value rather than testing
        /// single bits.
        /// </summary>
        [Flags]
        public enum AccessModes
        {
            Direct = 0,
            Transacted = 0x00010000,

            Simple = 0x08000000,

            Read = 0x00000000,
            Write = 0x00000001,
            ReadWrite = 0x00000002,
            ShareDenyNone = 0x00000040,
            ShareDenyRead = 0x00000030,
            ShareDenyWrite = 0x00000020,
            ShareExclusive = 0x00000010,

            Priority = 0x00040000,
            DeleteOnRelease = 0x04000000,
            NoScratch = 0x00100000,

            Create = 0x00001000,
            Convert = 0x00020000,
            FailIfThere = 0x00000000,
            NoSnapshot = 0x00200000,

            DirectSingleWriterMultipleReader = 0x00400000,
        }

        #endregion

        /// <summary>
        /// Returns thumbnails for a specific file.
        /// </summary>
        public interface IThumbnailFromFile
        {
            /// <summary>
            /// sideSize is the requested square edge in pixels; the result is a managed Bitmap
            /// built from the file.
            /// </summary>
            Bitmap ConstructBitmap(FileInfo info, int sideSize);
        }

        /// <summary>
        /// Returns thumbnails for a specific stream.
        /// </summary>
        public interface IThumbnailFromStream
        {
            /// <summary>
            /// Same contract as IThumbnailFromFile, but the image comes from a managed Stream
            /// instead of a file.
            /// </summary>
            Bitmap ConstructBitmap(Stream stream, int sideSize);
        }

        #region IThumnailProviderAPI

        /// <summary>
        /// Provides functionality for creating a thumbnail image from an item.
        /// </summary>
        [ComImport]
        [Guid("e357fccd-a995-4576-b01f-234630154e96")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IThumbnailProvider
        {
            /// <summary>
            /// Gets a thumbnail image and alpha type.
            /// </summary>
            /// <param name="squareLength">The maximum thumbnail size, in pixels. The Shell will scale the returned image proportionately if the returned bitmapHandle is either the width or height.</param>
            void GetThumbnail(uint squareLength, out IntPtr bitmapHandle, out uint bitmapType);
        }
        #endregion

        #region WIC Managed Interfaces

        /// <summary>
        /// Same vtable-order rule as the factory. Frames are numbered from 0, so valid GetFrame
        /// indexes run up to the GetFrameCount result minus 1.
        /// </summary>
        [ComImport]
        [Guid("9EDDE9E7-8DEE-47EA-99DF-E6FAF2ED44BF")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICBitmapDecoder
        {
            void QueryCapability(
                [In, MarshalAs(UnmanagedType.Interface)] IStream pIStream,
                out UInt32 pdwCapability);

            void Initialize(
                [In, MarshalAs(UnmanagedType.Interface)] IStream pIStream,
                [In] WIC.WICDecodeOptions cacheOptions);

            void GetContainerFormat(
                out Guid pguidContainerFormat);

            void GetDecoderInfo(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICBitmapDecoderInfo ppIDecoderInfo);

            void CopyPalette(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICPalette pIPalette);

            void GetMetadataQueryReader(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICMetadataQueryReader ppIMetadataQueryReader);

            /// <summary>
            /// Returns an embedded preview image; for a missing thumbnail, the error table maps the
            /// WINCODEC_ERR_CODECNOTHUMBNAIL code.
            /// </summary>
            void GetPreview(
                [MarshalAs(UnmanagedType.Interface)] out IWICBitmapSource ppIBitmapSource);

            void GetColorContexts(
                UInt32 cCount,
                [In, Out] IntPtr ppIColorContexts,
                out UInt32 pcActualCount);

            void GetThumbnail(
                [MarshalAs(UnmanagedType.Interface)] out IWICBitmapSource ppIThumbnail);

            void GetFrameCount(
                out UInt32 pCount);

            void GetFrame(
                [In] UInt32 index,
                [MarshalAs(UnmanagedType.Interface)] out IWICBitmapFrameDecode ppIBitmapFrame);
        }

        /// <summary>
        /// A COM interop interface does not inherit its base's slots, so the five IWICBitmapSource
        /// members are redeclared with new, first and in the same order. Without them,
        /// GetMetadataQueryReader would land in the GetSize slot.
        /// </summary>
        [ComImport]
        [Guid("3B16811B-6A43-4EC9-A813-3D930C13B940")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICBitmapFrameDecode : IWICBitmapSource
        {
            /// <summary>
            /// Width and height are ref parameters, so callers must give them initial values,
            /// usually 0, before the call fills them.
            /// </summary>
            new void GetSize(
                ref UInt32 puiWidth,
                ref UInt32 puiHeight);

            new void GetPixelFormat(
                [ComAliasName("WIC.WICPixelFormatGUID")] out Guid pPixelFormat);

            new void GetResolution(
                out double pDpiX,
                out double pDpiY);

            new void CopyPalette(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICPalette pIPalette);

            /// <summary>
            /// pBuffer must hold cbBufferSize bytes in rows of cbStride; for example, 64 × 64
            /// pixels in 24bpp BGR is 192 bytes per row and 12288 bytes in total.
            /// </summary>
            new void CopyPixels(
                [In] ref WIC.WICRect prc,
                [In] UInt32 cbStride,
                [In] UInt32 cbBufferSize,
                IntPtr pBuffer);

            void GetMetadataQueryReader(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICMetadataQueryReader ppIMetadataQueryReader);

            void GetColorContexts(
                UInt32 cCount,
                [In, Out] IntPtr ppIColorContexts,
                out UInt32 pcActualCount);

            void GetThumbnail(
                [MarshalAs(UnmanagedType.Interface)] out IWICBitmapSource ppIThumbnail);
        }

        /// <summary>
        /// Pixel-reading base interface; IWICBitmapFrameDecode repeats these five members in this
        /// exact order.
        /// </summary>
        [ComImport]
        [Guid("00000120-A8F2-4877-BA0A-FD2B6645FB94")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICBitmapSource
        {
            void GetSize(
                ref UInt32 puiWidth,
                ref UInt32 puiHeight);

            void GetPixelFormat(
                [ComAliasName("WIC.WICPixelFormatGUID")] out Guid pPixelFormat);

            void GetResolution(
                out double pDpiX,
                out double pDpiY);

            void CopyPalette(
                [In, MarshalAs(UnmanagedType.Interface)] WIC.IWICPalette pIPalette);

            void CopyPixels(
                [In] ref WIC.WICRect prc,
                [In] UInt32 cbStride,
                [In] UInt32 cbBufferSize,
                IntPtr pBuffer);
        }

        /// <summary>
        /// A color context is loaded from a file name, a memory buffer or an EXIF color-space
        /// value, then read back as a type, profile bytes or an EXIF value.
        /// </summary>
        [ComImport]
        [Guid("3C613A02-34B2-44EA-9A7C-45AEA9C6FD6D")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICColorContext
        {
            void InitializeFromFilename(
                [In, MarshalAs(UnmanagedType.LPWStr)] string wzFilename);

            void InitializeFromMemory(
                [In] ref byte pbBuffer,
                [In] UInt32 cbBufferSize);

            void InitializeFromExifColorSpace(
                [In] UInt32 value);

            void GetType(
                out WIC.WICColorContextType pType);

            /// <summary>
            /// pbBuffer is a ref to the first byte, so callers pass element 0 of an array that is
            /// cbBuffer bytes long; pcbActual receives the profile's byte count.
            /// </summary>
            void GetProfileBytes(
                [In] UInt32 cbBuffer,
                [In, Out] ref byte pbBuffer,
                out UInt32 pcbActual);

            void GetExifColorSpace(
                out UInt32 pValue);
        }

        /// <summary>
        /// Exposes the metadata readers inside a block, by index from 0 to the GetCount result
        /// minus 1 or through an enumerator.
        /// </summary>
        [ComImport]
        [Guid("FEAA2A8D-B3F3-43E4-B25C-D1DE990A1AE1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICMetadataBlockReader
        {
            void GetContainerFormat(
                out Guid pguidContainerFormat);

            void GetCount(
                out UInt32 pcCount);

            void GetReaderByIndex(
                         [In]
            UInt32 nIndex,
                         [MarshalAs(UnmanagedType.Interface)] out IWICMetadataReader ppIMetadataReader);
            void GetEnumerator(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IEnumUnknown ppIEnumMetadata);
        }

        [ComImport]
        [Guid("DC2BB46D-3F07-481E-8625-220C4AEDBB33")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICEnumMetadataItem
        {

            /// <summary>
            /// Each PROPVARIANT argument is a single struct passed by ref, so only one item fits
            /// per call, and celt must therefore be 1.
            /// </summary>
            void Next(
                      [In]
            UInt32 celt,
                      [In, Out]
            ref PROPVARIANT rgeltSchema,
                      [In, Out]
            ref PROPVARIANT rgeltId,
                      [In, Out, Optional]
            ref PROPVARIANT rgeltValue,
                      [Optional]
            out UInt32 pceltFetched);

            void Skip(
                      [In]
            UInt32 celt);

            /// <summary>
            /// Reset moves back to the first item; Clone returns a separate enumerator of the same
            /// items.
            /// </summary>
            void Reset();

            void Clone(
                       [MarshalAs(UnmanagedType.Interface)] out IWICEnumMetadataItem ppIEnumMetadataItem);
        }

        #region IWICMetadataReader

        /// <summary>
        /// Each metadata item is a schema, id and value triple of PROPVARIANTs, read by index, by
        /// schema and id, or through GetEnumerator.
        /// </summary>
        [ComImport]
        [Guid("9204FE99-D8FC-4FD5-A001-9536B067A899")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWICMetadataReader
        {
            void GetMetadataFormat(
                out Guid pguidMetadataFormat);

            void GetMetadataHandlerInfo(
                [MarshalAs(UnmanagedType.Interface)] out WIC.IWICMetadataHandlerInfo ppIHandler);
            void GetCount(
                out UInt32 pcCount);

            /// <summary>
            /// Fills the three structs for item nIndex, which ranges from 0 to the GetCount result
            /// minus 1. The caller reads the union member that matches each vt, for example uiVal
            /// for VT_UI2 or pwszVal for VT_LPWSTR.
            /// </summary>
            void GetValueByIndex(
                             [In]
                UInt32 nIndex,
                             [In, Out]
                ref PROPVARIANT pvarSchema,
                             [In, Out]
                ref PROPVARIANT pvarId,
                             [In, Out]
                ref PROPVARIANT pvarValue);

            /// <summary>
            /// Schema and id are inputs, and pvarValue receives the value; its vt selects which
            /// union member to read.
            /// </summary>
            void GetValue(
                          [In]
              ref PROPVARIANT pvarSchema,
                          [In]
              ref PROPVARIANT pvarId,
                          [In, Out]
              ref PROPVARIANT pvarValue);


            void GetEnumerator(
                [MarshalAs(UnmanagedType.Interface)] out IWICEnumMetadataItem ppIEnumMetadata);

        }
        #endregion

        #endregion
    }
}
