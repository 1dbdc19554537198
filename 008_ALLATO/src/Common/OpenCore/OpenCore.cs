/*
 * Declares platform-invoke bindings to a native library covering package files, color conversion,
 * hue-circle drawing and hit testing, live-preview exposure calculation and number formatting,
 * plus thin managed wrappers around some of them. Paths are embedded in structs as fixed-length
 * UTF-8 byte arrays through Utf8Marshaled_OC_MAX_PATH, so the managed layouts line up with native
 * char arrays. Structs that native code takes by pointer go through CallMarshalled, which copies
 * the struct into unmanaged memory, calls native code, copies the result back into the caller's
 * variable and frees the block. The formatting wrappers pass a per-thread StringBuilder for native
 * code to fill and return its contents as a string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using ALLATO.Common.Resources;
using ALLATO.Common.Win32;
using ALLATO.Framework.NativeInterop;

namespace ALLATO.Common.OpenCore
{
    /// <summary>Contains all the extern DLL calls into the OpenCore DLL.</summary>
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true),
     Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true),
     Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public static class OpenCore
    {
        public const int OC_MAX_IMAGES_IN_PACKAGE = 3;
        public const int OC_MAX_LCC_FILES_PER_IMAGE = 10;
        /// <summary>
        /// Sets the byte length of every embedded path buffer, so changing it changes the size and
        /// field offsets of each struct that contains a path.
        /// </summary>
        const int OC_MAX_PATH = 260; // WARNING: this must match define in OpenCore.cpp
        /// <summary>
        /// Sizes each manifest string in OC_IPPackageInfo. Those structs use the default ANSI
        /// character set, so each field takes 16384 bytes inline, and the nine manifest fields
        /// alone take 9 × 16384 = 147456 bytes.
        /// </summary>
        const int OC_WRITE_BUFFER_SIZE = 16 * 1024; // WARNING: this must match define in OpenCore.cpp
        /// <summary>
        /// Sets the length of the inline filesToUnpack array in OC_IPUnpackingInfo.
        /// </summary>
        public const int OC_MAX_FILES_PER_IMAGE = 4;

		/// <summary>Define the C interface name of the DLL</summary>
		public const string DLL = "OpenCoreDll.dll";

        /// <summary>
        /// Holds a path as exactly OC_MAX_PATH bytes of UTF-8 laid out inline, so the marshaler
        /// emits a native char array rather than a pointer.
        /// </summary>
        public struct Utf8Marshaled_OC_MAX_PATH : IUtf8MarshaledString
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = OC_MAX_PATH)]
            byte[] m_utf8Bytes;

            /// <summary>
            /// Builds an instance by asking the helper to write the string's UTF-8 bytes into a
            /// buffer of the fixed OC_MAX_PATH length, so every instance created here has the size
            /// the layout expects.
            /// </summary>
            public static Utf8Marshaled_OC_MAX_PATH Create(string argValue)
            {
                var result = new Utf8Marshaled_OC_MAX_PATH();
                Utf8MarshalHelper.StringToFixedLengthUtf8Bytes(argValue, ref result.m_utf8Bytes, OC_MAX_PATH);
                return result;
            }

            /// <summary>
            /// Decodes the stored bytes on each access; it does not cache the resulting string.
            /// </summary>
            public string Value => Utf8MarshalHelper.StringFromUtf8Bytes(m_utf8Bytes);
            public override string ToString() => Value;
        }

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public extern static void OpenCore_Initialize();

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public extern static void OpenCore_Deinitialize();

        /// <summary>
        /// Describes one file inside a package. Pack = 4 limits field alignment to 4 bytes, so the
        /// uint and pointer fields must stay in this order to match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_IPFileInfo
        {
            public Utf8Marshaled_OC_MAX_PATH szFilePath;
            public Utf8Marshaled_OC_MAX_PATH szFileName;
            public Utf8Marshaled_OC_MAX_PATH szFileID;
            public uint unExtraAllocationBytes;
            /// <summary>
            /// Tells the native side whether the file comes from disk or from memory; Pack sets the
            /// memory variant together with pData.
            /// </summary>
            public OC_IPPackingTypeEnum ePackingType;
            public uint unFileCompressedSize;
            public uint unFileUnCompressedSize;
            public uint unFileOffset;
            public uint unLastModDate;
            /// <summary>
            /// Points at the file's bytes when the memory packing type is used; Pack leaves
            /// ownership of this memory with its caller.
            /// </summary>
            public IntPtr pData;
        }

        /// <summary>
        /// Groups every file that belongs to one image. The LCC and ICC lists are passed as a count
        /// plus a native pointer, while the other files are embedded directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_IPImagePackingInfo
        {
            public OC_IPFileInfo imageFile;
            public uint numLccs;
            public IntPtr pLccFiles;
            public OC_IPFileInfo settingsFile;
            public OC_IPFileInfo proxyFile;
            public uint numIccs;
            public IntPtr pIccFiles;
            public OC_IPFileInfo comaskFile;

            /// <summary>
            /// Re-reads numLccs entries from pLccFiles through ToManagedArray on every access, so
            /// the count and pointer must describe the same native array.
            /// </summary>
            public OC_IPFileInfo[] LccFiles => pLccFiles.ToManagedArray<OC_IPFileInfo>(numLccs);

            public OC_IPFileInfo[] IccFiles => pIccFiles.ToManagedArray<OC_IPFileInfo>(numIccs);
        }

        /// <summary>
        /// Each value is a distinct bit, so values can be combined with bitwise OR even though the
        /// enum has no Flags attribute.
        /// </summary>
        public enum OC_IPFileTypesEnum
        {
            OC_IPFileTypes_RawFile = 0x00000002,
            OC_IPFileTypes_SettingFile = 0x00000004,
            OC_IPFileTypes_LccFile = 0x00000008,
            OC_IPFileTypes_ProxyFile = 0x00000010,
            OC_IPFileTypes_ICCFile = 0x00000020,
            OC_IPFileTypes_COMASKFile = 0x00000040
        }

        /// <summary>
        /// Embeds a complete OC_IPPackageInfo, so this struct carries all of the inline manifest
        /// buffers as well.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct OC_IPUpdatePackageInfo
		{
			public Utf8Marshaled_OC_MAX_PATH sPackagePath;
			public uint nIndex;
			public OC_IPImagePackingInfo imageData;
			public OC_IPPackageInfo packageData;
		}

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		extern static Int32 UpdatePackage(IntPtr argPUpdateInfo);

		/// <summary>
		/// Copies the struct to an unmanaged block through CallMarshalled, so changes written by
		/// native code show up in argUpdateInfo after the call. The return value is the native
		/// status code unchanged.
		/// </summary>
		public static int UpdatePackage(ref OC_IPUpdatePackageInfo argUpdateInfo)
		{
            return CallMarshalled(UpdatePackage, ref argUpdateInfo);
		}

		/// <summary>Use SizeConst to match the size of the native char[OC_WRITE_BUFFER_SIZE].</summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct OC_IPPackageInfo
		{
			public Utf8Marshaled_OC_MAX_PATH path;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifestRoot;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest50Root;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest70Root;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest80Root;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest81Root;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest82Root;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest90Root;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest91Root;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = OC_WRITE_BUFFER_SIZE)]
			public string manifest100Root;
			/// <summary>
			/// Holds the package type, platform and a native pointer to the per-image array.
			/// </summary>
			public OC_IPPackageMetaData data;
		}

		/// <summary>
		/// Passed to OC_CleanUpPackageData to tell native code which kind of structure the pointer
		/// refers to.
		/// </summary>
		public enum OC_IPPackage_ObjType
		{
			OC_IPPackage_ObjType_PackageInfo = 0,
			OC_IPPackage_ObjType_ImagePackaging = 1,
			OC_IPPackage_ObjType_UpdatePackageInfo = 2,
			OC_IPPackage_ObjType_FileInfo = 3,
			OC_IPPackage_ObjType_PackingInfo = 4,
			OC_IPPackage_ObjType_UnpackingInfo = 5
		};

		public enum OC_IPPackageTypeEnum
		{
			OC_IPPackageType_Regular = 0,
			OC_IPPackageType_Stitched = 1,
			OC_IPPackageType_HDR = 2
		};

		public enum OC_IPPackagePlatformEnum
		{
			/// <summary>
			/// The -1 value lets native code report that the platform could not be determined.
			/// </summary>
			OC_IPPackagePlatformUnknown = -1,
			OC_IPPackagePlatformMacintosh = 0,
			OC_IPPackagePlatformWindows = 1
		};

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct OC_IPPackageMetaData
		{
			public OC_IPPackageTypeEnum type;
			public OC_IPPackagePlatformEnum platform;
			public uint nImages;
			public IntPtr pImagesData;
            /// <summary>
            /// Rebuilds the array from pImagesData and nImages on every access; a zero count or an
            /// unset pointer has to be handled by ToManagedArray.
            /// </summary>
            public OC_IPImagePackingInfo[] Images => pImagesData.ToManagedArray<OC_IPImagePackingInfo>(nImages);
		}

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		extern static Int32 OC_GetPackageInfo(IntPtr argPInfo);

        /// <summary>
        /// Fills argInfo with the struct as copied back from native memory after the call. The
        /// native status code is returned unchanged.
        /// </summary>
        public static int OC_GetPackageInfo(ref OC_IPPackageInfo argInfo)
        {
            return CallMarshalled(OC_GetPackageInfo, ref argInfo);
        }

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 IsPackageFile([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string packageFullPath);

        /// <summary>Checks whether the file has the extension .EIP or .IIP.</summary>
        /// <remarks>Checks the file extension and if it's correct, asks the DLL to verify that the file format is the EIP file format.</remarks>
        /// <returns><c>true</c> if the file is an EIP file.</returns>
        public static bool IsPackage(string argFilePath)
        {
            // Checks the extension first and case-insensitively: "scan.eip" passes, while
            // "scan.zip" returns false without calling native code. A null path throws from
            // EndsWith.
            if (
                (!argFilePath.EndsWith(".EIP", StringComparison.InvariantCultureIgnoreCase)) &&
                (!argFilePath.EndsWith(".IIP", StringComparison.InvariantCultureIgnoreCase)))
                return false;

            // Native code returns 0 when the format matches, so any nonzero result counts as not a
            // package.
            if (IsPackageFile(argFilePath) != 0)
                return false;

            return true;
        }

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 OC_RemoveFileFromPackage(
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string packageFullPath,
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string filePathInPackage);

        /// <summary>
        /// Reports success only when the native status is exactly 0; other codes are reduced to
        /// false.
        /// </summary>
        public static bool RemoveFileFromPackage(string packagePath, string internalFilePath)
        {
            return OC_RemoveFileFromPackage(packagePath, internalFilePath) == 0;
        }

        /// <summary>
        /// Fields can only be set through the constructor. The struct is passed by value to
        /// MatchPredefinedSlice and by reference to GenerateBasicHUECircle91.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_SRGB
        {
            float m_red;
            float m_green;
            float m_blue;

            public OC_SRGB(float r, float g, float b)
            {
                m_red = r;
                m_green = g;
                m_blue = b;
            }
        }

        /// <summary>
        /// Integer and float variants of the conversions follow; each returns its three components
        /// through out parameters rather than a struct.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void OC_ColorConversion_RGBtoHSV(int R, int G, int B, out int H, out int S, out int V);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void OC_ColorConversion_HSVtoRGB(int H, int S, int V, out int R, out int G, out int B);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void OC_ColorConversion_fastHSVtoRGB(int H, int S, int V, out int R, out int G, out int B);
        
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void OC_ColorConversion_RGBtoHSVF(float R, float G, float B, out float H, out float S, out float V);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void OC_ColorConversion_HSVtoRGBF(float H, float S, float V, out float R, out float G, out float B);

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_HSV
        {
            public float m_hue;
            public float m_saturation;
            public float m_value;
        }

        /// <summary>
        /// Values come back in OC_PiePartInfo.type from the hit-detect calls and are passed back to
        /// the move calls, so the numbers must stay in step with the native enum.
        /// </summary>
        public enum PiePart
        {
            pie_part_none = 0,
            pie_part_highHue = 1,
            pie_part_lowHue = 2,
            pie_part_highSat = 3,
            pie_part_lowSat = 4,
            pie_part_center = 5,
            pie_part_rotationHandle = 6,
            pie_part_lightnessSliderHandle = 7,
            pie_part_lightnessSliderTrack = 8,
            pie_part_saturationSliderHandle = 9,
            pie_part_saturationSliderTrack = 10
        }

        /// <summary>
        /// These calls take the correction list by reference and may rewrite it in place, so
        /// callers see the changes in their own variable.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void ColorCorrection_GetPredefinedSlices(ref ImgCore.OC_ColorCorrectionList colorCorrections, uint slices, float smoothness);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void ColorCorrection_SetLowHueForPredefinedSlice(ref ImgCore.OC_ColorCorrectionList colorCorrections, uint slice, float newLowHue);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void ColorCorrection_SetHighHueForPredefinedSlice(ref ImgCore.OC_ColorCorrectionList colorCorrections, uint slice, float newHighHue);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void ColorCorrection_SetSmoothnessForPredefinedSlices(ref ImgCore.OC_ColorCorrectionList colorCorrections, float newSmoothness);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void ColorCorrection_MatchPredefinedSlice(ref ImgCore.OC_ColorCorrectionList colorCorrections, OC_SRGB colorToMatch, out Int32 colorCorrectionIndex);

        /// <summary>
        /// Draws into a caller-owned pixel buffer described by width, height, stride (bytes per
        /// row) and dpi.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void GenerateBasicHUECircle91(IntPtr imageBuffer, UInt32 width, UInt32 height, UInt32 stride, float dpi,
            [In] ref ImgCore.OC_ColorCorrectionList colorCorrections, UInt32 slice, [In] ref OC_SRGB pick);

        /// <summary>
        /// Same entry point as the overload above, but it takes the pick color as a raw pointer, so
        /// a caller can provide one without an OC_SRGB instance.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void GenerateBasicHUECircle91(IntPtr imageBuffer, UInt32 width, UInt32 height, UInt32 stride, float dpi,
            [In] ref ImgCore.OC_ColorCorrectionList colorCorrections, UInt32 slice, IntPtr pick);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void GenerateAdvancedHUECircle91(IntPtr imageBuffer, UInt32 width, UInt32 height, UInt32 stride, float dpi, ImgCore.OC_ColorCorrection cc);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void GenerateEmptyHUECircle91(IntPtr imageBuffer, UInt32 width, UInt32 height, UInt32 stride, float dpi);

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_POINT
        {
            public float x;
            public float y;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_PiePartInfo
        {
            public PiePart type;
            public OC_POINT offset;
            public OC_HSV colorAtOffset;
            public OC_HSV currentPointColor;
        }
        
        /// <summary>
        /// Returns the hit result by value. It reports which part lies under the point, together
        /// with its offset and colors.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static OC_PiePartInfo HitDetectInBasicHUECircle91(OC_POINT p, uint width, uint height, float dpi, ref ImgCore.OC_ColorCorrectionList colorCorrections, uint slice);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static OC_PiePartInfo HitDetectInAdvancedHUECircle91(OC_POINT p, uint width, uint height, float dpi, ImgCore.OC_ColorCorrection cc);

        /// <summary>
        /// Moves a part to follow the pointer position, while MovePartInAdvancedHUECircle91 moves
        /// it by a relative amount. Both write the updated correction back through the ref
        /// parameter.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void MovePartToMouseInAdvancedHUECircle91(PiePart part, OC_POINT p, uint width, uint height, float dpi, ref ImgCore.OC_ColorCorrection cc);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void MovePartInAdvancedHUECircle91(PiePart part, float moveAmount, uint width, uint height, float dpi, ref ImgCore.OC_ColorCorrection cc);

        /// <summary>
        /// Narrows WPF's double coordinates to float, so precision beyond float range is dropped.
        /// </summary>
        public static OC_POINT ToOcPoint(this Point argPoint)
        {
            return new OpenCore.OC_POINT { x = (float)argPoint.X, y = (float)argPoint.Y };
        }

        /// <summary>
        /// The histogram is marshaled as a 256-element array, and its real length is also passed
        /// separately. The bool parameter marshals by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void CalcLivePreviewIntegrationAndGain(
            [In] float desiredLightness,
            [In] float desiredQuality,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] uint[] histogram,
            [In] uint histogramLength,
            [In] uint curIntegrationTime,
            [In] bool overExposed,
            out uint outIntegrationTime,
            out float outGain,
            out uint outCleanUpLevel);
    
        /// <summary>
        /// CharSet.Unicode makes the StringBuilder a UTF-16 buffer. resultSize passes in the buffer
        /// capacity and may be updated by native code.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void PrettyPrint_FormatFNumber(double number, StringBuilder resultText, ref Int32 resultSize);

        /// <summary>
        /// The localized unit words are passed so native code can build phrases in the current
        /// language.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void PrettyPrint_FormatExposureTime(
            double number, StringBuilder resultText, ref Int32 resultSize, 
            [In] string szHour, [In] string szHours, 
            [In] string szMinute, [In] string szMinutes,
            [In] string szSecond, [In] string szSeconds);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void PrettyPrint_FormatExposureBias(double number, StringBuilder resultText, ref Int32 resultSize);

        //──────────────────────────────────────────────────────────────

        [ThreadStatic]
        static StringBuilder s_sharedStringBuilder;
        /// <summary>
        /// Created lazily because a ThreadStatic field initializer would run on only one thread;
        /// the null check gives each thread its own 1024-capacity builder. Threads therefore never
        /// share a buffer, but two calls on the same thread reuse it.
        /// </summary>
        static StringBuilder SharedStringBuilder =>
            s_sharedStringBuilder == null
                ? s_sharedStringBuilder = new StringBuilder(1024)
                : s_sharedStringBuilder;

        /// <summary>
        /// Read once when the type is initialized, so the formatter uses the localized words
        /// available at that moment.
        /// </summary>
        static readonly string I18N_SHUTTER_TIME_HOUR = I18N.SHUTTER_TIME_HOUR;
        static readonly string I18N_SHUTTER_TIME_HOURS = I18N.SHUTTER_TIME_HOURS;
        static readonly string I18N_SHUTTER_TIME_MINUTE = I18N.SHUTTER_TIME_MINUTE;
        static readonly string I18N_SHUTTER_TIME_MINUTES = I18N.SHUTTER_TIME_MINUTES;
        static readonly string I18N_SHUTTER_TIME_SECOND = I18N.SHUTTER_TIME_SECOND;
        static readonly string I18N_SHUTTER_TIME_SECONDS = I18N.SHUTTER_TIME_SECONDS;

        /// <summary>
        /// Forwards directly to the native crash trigger.
        /// </summary>
        public static void TestCrash() => OC_TestCrash();

        public static void TestAbortCrash() => OC_TestAbortCrash();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void OC_TestCrash();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void OC_TestAbortCrash();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        extern static int OC_CleanUpPackageData(IntPtr pUpdateInfo, OC_IPPackage_ObjType pInfo);

        /// <summary>
        /// The lambda captures pInfo so the two-argument native call fits the single-pointer Func
        /// that CallMarshalled expects.
        /// </summary>
        public static int OC_CleanUpPackageData(ref OC_IPPackageInfo argPUpdateInfo, OC_IPPackage_ObjType pInfo)
        {
            return CallMarshalled(p => OC_CleanUpPackageData(p, pInfo), ref argPUpdateInfo);
        }

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static int PackImageData(ref OC_IPPackingInfo pInfo);
        
        /// <summary>
        /// Packs one in-memory image of size bytes into the package at packagePath. The caller
        /// keeps ownership of img.
        /// </summary>
        public static bool Pack(string packagePath, IntPtr img, uint size, string filename)
        {
            Int32 retVal = 0;
            OC_IPPackingInfo packingInfo = new OC_IPPackingInfo();
            var imagesInfo = new OC_IPImagePackingInfo[1];

            // A count of 1 matches the single-element block allocated below.
            packingInfo.nImages = 1;
            packingInfo.sPackagePath = Utf8Marshaled_OC_MAX_PATH.Create(packagePath);

            try
            {
                imagesInfo[0].imageFile.pData = img;
                imagesInfo[0].imageFile.szFilePath = Utf8Marshaled_OC_MAX_PATH.Create(filename);
                imagesInfo[0].imageFile.unFileUnCompressedSize = size;
                // Both sizes are set to size because the data is handed over uncompressed.
                imagesInfo[0].imageFile.unFileCompressedSize = size;
                imagesInfo[0].imageFile.ePackingType = OC_IPPackingTypeEnum.OC_IPPackingType_Memory;
                
                // Sizes the unmanaged block from the marshaled layout rather than the managed one,
                // since the two differ for the embedded byte arrays.
                var sizeImagesInfo = Marshal.SizeOf(imagesInfo[0]);
                packingInfo.pImagesInfo = Marshal.AllocHGlobal(sizeImagesInfo);
                
                // The block is freshly allocated, so there is no previous content to destroy
                // before the copy.
                Marshal.StructureToPtr(imagesInfo[0], packingInfo.pImagesInfo, false);
                retVal = PackImageData(ref packingInfo);
            }
            finally
            {
                // cleanup - pData is not mine
                Marshal.DestroyStructure<OC_IPImagePackingInfo>(packingInfo.pImagesInfo);
                // Runs after DestroyStructure has released anything the marshaler allocated for
                // the copy, and frees only the block allocated here.
                Marshal.FreeHGlobal(packingInfo.pImagesInfo);
            }

            // Any nonzero native status becomes false.
            if (retVal != 0)
                return false;

            return true;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_IPPackingInfo
        {
            public UInt32 nImages;
            public IntPtr pImagesInfo;
            public Utf8Marshaled_OC_MAX_PATH sPackageName;
            public Utf8Marshaled_OC_MAX_PATH sPackagePath;

            public OC_IPImagePackingInfo[] ImagesInfo => pImagesInfo.ToManagedArray<OC_IPImagePackingInfo>(nImages);
        }

        /// <summary>
        /// Files is implicitly 0 and Memory is 1, and these values must match the native enum.
        /// </summary>
        public enum OC_IPPackingTypeEnum
        {
            OC_IPPackingType_Files,
            OC_IPPackingType_Memory
        }

        /// <summary>
        /// Possible unpacking types.
        /// </summary>
        public enum OC_IPUnpackingTypeEnum
        {
            /// <summary>Used for unpacking EIP packages to the user directory. The package is closed.</summary>
            OC_IPUnpackingType_ExtractAllFiles = 0,

            /// <summary>Used for unpacking EIP packages for User Macros. The package is closed</summary>
            OC_IPUnpackingType_ExtractSomeFiles = 1,

            /// <summary>Used for loading and image file from the package into memory. The package is closed and the stored information is still valid (note: CleanUp needs to be called after)</summary>
            OC_IPUnpackingType_LoadOneFileToMemory = 2
        };

        /// <summary>
        /// Structure used for unpacking EIP files.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct OC_IPUnpackingInfo
        {
            public Utf8Marshaled_OC_MAX_PATH sPackageFullPath; // Full file's path
            public Utf8Marshaled_OC_MAX_PATH sUnpackingFolderPath; // Folder where we are helping to extract files out.

            /// <summary>
            /// Selects one of the unpacking modes described on OC_IPUnpackingTypeEnum.
            /// </summary>
            public OC_IPUnpackingTypeEnum eType;
            /// <summary>
            /// Gives the number of entries in filesToUnpack that are in use; the array is always
            /// marshaled with OC_MAX_FILES_PER_IMAGE slots.
            /// </summary>
            public UInt32 nFilesToUnpack;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = OC_MAX_FILES_PER_IMAGE)]
            public OC_IPFileInfo[] filesToUnpack;

            public uint nImageIndex;
            /// <summary>
            /// Pointer and size pair for a memory buffer, declared next to the image index.
            /// </summary>
            public IntPtr pBuffer;
            public uint nBufferSize;
        }

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static int UnpackImageData(ref OC_IPUnpackingInfo pInfo);

        //──────────────────────────────────────────────────────────────

        static TResult CallMarshalled<TResult, TStruct>(Func<IntPtr, TResult> argFunc, ref TStruct argStruct)
            where TStruct : struct
        {
            // Allocates exactly the marshaled size of TStruct; for OC_IPPackageInfo that includes
            // every inline manifest buffer.
            var structSize = Marshal.SizeOf(typeof(TStruct));
            var structPtr = Marshal.AllocHGlobal(structSize);
            try
            {
                // The last argument is false because the block is new and holds nothing the
                // marshaler would need to free.
                Marshal.StructureToPtr(argStruct, structPtr, false);
                var retVal = argFunc(structPtr);
                // Copies native changes back into the caller's struct. If argFunc throws, this
                // line is skipped and argStruct keeps its old value.
                argStruct = Marshal.PtrToStructure<TStruct>(structPtr);
                return retVal;
            }
            finally
            {
                // Releases marshaler-owned allocations inside the block before the block itself is
                // freed, and does so even when the call throws.
                Marshal.DestroyStructure<TStruct>(structPtr);
                Marshal.FreeHGlobal(structPtr);
            }
        }

        public static string PrettyPrint_FormatFNumber(double number, bool addF)
        {
            // Uses the current thread's shared builder, so the returned string has to be taken
            // before another formatting call on the same thread.
            var text = SharedStringBuilder;
            // Tells native code the buffer capacity, which starts at 1024 characters.
            var textSize = text.Capacity;

            PrettyPrint_FormatFNumber(number, text, ref textSize);
            // The "f/" prefix is skipped when native code produced "--"; any other text gets "f/"
            // inserted in front of it.
            if (addF && (text.ToString() != "--"))
                text.Insert(0, "f/");
        
            // Returns a new string, so later reuse of the shared builder does not change what the
            // caller holds.
            return text.ToString();
        }

        public static string PrettyPrint_FormatExposureTime(double number)
        {
            var text = SharedStringBuilder;
            var textSize = text.Capacity;

            // Passes singular and plural words for hours, minutes and seconds, so native code can
            // pick the form that fits the value.
            PrettyPrint_FormatExposureTime(
                number, text, ref textSize,
                I18N_SHUTTER_TIME_HOUR, I18N_SHUTTER_TIME_HOURS,
                I18N_SHUTTER_TIME_MINUTE, I18N_SHUTTER_TIME_MINUTES,
                I18N_SHUTTER_TIME_SECOND, I18N_SHUTTER_TIME_SECONDS);

            return text.ToString();
        }

        /// <summary>
        /// Works the same way as the other formatters and returns native output unchanged, with no
        /// prefix added.
        /// </summary>
        public static string PrettyPrint_FormatExposureBias(double number)
        {
            var text = SharedStringBuilder;
            var textSize = text.Capacity;

            PrettyPrint_FormatExposureBias(number, text, ref textSize);

            return text.ToString();
        }
    }
}
