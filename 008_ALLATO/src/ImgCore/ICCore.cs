/*
 * Declares the managed copies of the enumerations, structures and callback signatures that are
 * passed to a native imaging library. Structures use sequential layout packed to 4 bytes, so field
 * order, field types and every fixed array size must match the native declarations exactly.
 * Reordering or resizing one field shifts the offset of every field after it. Enumerations carry
 * the integer values the native side expects, and several of them are bit sets that are combined
 * with OR. The cdecl delegates describe managed handlers that native code calls through function
 * pointers, and some of those pointers travel inside the job structures below.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    /// <summary>
    /// Numbering starts at 1, so default(ColorProfileClass) is 0, which is not a named member; code
    /// that switches on this type must handle that unnamed zero.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum ColorProfileClass
    {
		Monitor = 1,
		Printer	= 2,
		Scanner	= 3,
		Link	= 4,
		Abstract= 5,
		Colorspace = 6,
		Named	= 7,
    }
	/// <summary>
	/// Takes no arguments and returns nothing, so the native side can only signal that the event
	/// happened. Like every delegate here, the instance handed over must stay referenced from
	/// managed code for as long as native code may call it, or the garbage collector can reclaim
	/// it.
	/// </summary>
	[Obfuscation(Feature = "renaming", Exclude = false)]
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void CrashCallback();
	
	/// <summary>
	/// Specifies the intent of a transform.
	/// There are two set of options, the first describes the intent, the second the processing of the transform.
	/// The second set allows to strike a balance between speed and quality.
	/// The flags need to be combined with an intent from the first set.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
	public enum ICCIntent
	{
		/// <summary>
		/// The four intents take the implicit values 0 to 3. The processing flags sit in higher
		/// bits so they can be ORed onto an intent, for example relative_colorimetric | flag_bpc =
		/// 1 | 0x400 = 0x401, and absolute_colorimetric | flag_bpc | priority_tones = 3 | 0x400 |
		/// 0x1000 = 0x1403.
		/// </summary>
		perceptual,
		relative_colorimetric,
		saturation,
		absolute_colorimetric,
		flag_bpc				= 0x000400,	///< Black point compensation
		/// <summary>
		/// flag_bpc_proof and priority_dr are 0, the same value as perceptual, so ORing them in
		/// changes nothing and they name the default choice of each flag pair; Enum.ToString on a
		/// zero value may return any of these three names.
		/// </summary>
		flag_bpc_proof			= 0x000000, ///< Proofing without black point compensation
		priority_dr				= 0x000000, ///< Prioritize detail preservation, equivalent to adobe's colorimetric rendering ("preprocessing applied")
		priority_tones			= 0x001000, ///< Prioritize fast smooth transitions over detail preservation, equivalent to adobe's color rendering ("gamut applied")
	}
    /// <summary>
    /// The handler receives a message kind and an integer value and writes its answer into
    /// returnValue, which native code reads back after the call. argContext is the same kind of
    /// pointer that the job structures carry next to their statusCallback field.
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void ICPStatusCallback
	(
		IC_CallbackType messageType,
		int value,
		ref IC_CallbackReturnValue returnValue,
		IntPtr argContext
	);
    /// <summary>
    /// The string parameter is marshaled with the attribute's default character set, which is Ansi.
    /// The handler reports success or failure only through returnValue.
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void DoneMemoryFileCallbackDelegate
	(
		string identified,
		IntPtr pointer,
		ref int returnValue	// Please reset or set this value to 0 if error,else return 1.
	);
    /// <summary>
    /// Both pointer and datasize are passed by reference, so the handler fills them in for native
    /// code to read after the call returns; returnValue follows the same 0 or 1 rule as in the
    /// matching done callback.
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void GetMemoryFileCallbackDelegate
	(
		string identifier,
		ref IntPtr pointer,
		ref uint datasize,
		ref int returnValue	// Please reset or set this value to 0 if error,else return 1.
	);
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_AnchorPoint
    {
        /// <summary>
        /// Center is 0, the four corners take 1 to 4 and the four edge midpoints take 5 to 8, so a
        /// value above 8 names no anchor.
        /// </summary>
        apCenter = 0,
        apNW = 1,
        apNE = 2,
        apSW = 3,
        apSE = 4,
        apN = 5,
        apS = 6,
        apE = 7,
        apW = 8
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_ArtEffectCenter
    {
        artCenterCrop = 0,			///< Use the center of the crop area to apply the center of the art effect.
        artCenterCam = 1,			///< Use the optical center of the camera to apply the center of the art effect.
        artCenterLens = 2,			///< Use the optical center of the lens (from LCC file) to apply the center of the lens effect.
        artCenterCustom = 3			///< Use a custom position to apply the center of the art effect. centerCustomX/Y must be defined.
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_ArtEffectShape
    {
        artShapeCircular = 0,	///< Circular ellipse shape.
        artShapeElliptic = 1	///< Elliptic ellipse shape.
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_AutoFeature : uint
    {
        /// <summary>
        /// Declared as uint with autofEnd at 0, so the other members follow as 1 and 2;
        /// IC_AutoProperty repeats the same three values.
        /// </summary>
        autofEnd = 0,
        autofRotation,
        autofKeystone,
    }
    /// <summary>
    /// Twelve floats followed by five bools; each bool in a marshaled structure defaults to a
    /// 4-byte Win32 BOOL, so the native size is 12 × 4 + 5 × 4 = 68 bytes, and changing a bool to
    /// another type would shift nothing before it but would change the size.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_AutoParameters
    {
        public float rGain;
        public float gGain;
        public float bGain;

        public float autoLevellowerPct;
        public float autoLevelupperPct;
        public float autoLevellowerValue;
        public float autoLevelupperValue;

        public float autoExposure;

        public float autoContrast;
        public float autoBrightness;

        public float autoShadow;
        public float autoHighlight;

        public bool setRGBGain;
        public bool setLevels;
        public bool setExposure;
        public bool setContrastBrightness;
        public bool setShadowHighlight;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_AutoProperty : uint
    {
        autopEnd = 0,
        autopRotation,
        autopKeystone,
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_BoxF
    {
        public float cx;
        public float cy;
        public float width;
        public float height;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_Brush
    {
        public float size;
        public float hardness;
        public float opacity;
        public float flow;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_BrushMode
    {
        /// <summary>
        /// Members take implicit values in order, from brushDraw = 0 through icbmRemove = 11, so
        /// inserting a member anywhere but at the end renumbers every mode after it on the native
        /// side.
        /// </summary>
        brushDraw,
        brushErase,
        brushAutoDraw,
        brushAutoErase,
        // The brush modes of painting, retouching and repair, as the local adjustments name them.
        IC_BRUSH_PAINT_MASK,
        IC_BRUSH_SMOOTH,
        IC_BRUSH_ENHANCE,
        IC_BRUSH_SHARPEN,
        IC_BRUSHMODE_HEALING,
        IC_BRUSHMODE_CLONING,
        icbmRepairAutoHeal,
        icbmRemove
    }
    
	/// <summary>
	/// A [Flags] set: Cache_Thumb | Cache_Preview gives 3, and Cache_Nothing (0) is the empty set.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers=true, Exclude=false)]
    [Flags()]
    public enum IC_CacheFlags
    {
        Cache_Nothing = 0,
        Cache_Thumb = 1,
        Cache_Preview = 2,
    }
                
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_CacheTypes
    {
        /// <summary>
        /// Implicit values run from CalibrationCache = 0 to PyramidCache = 13; new cache kinds
        /// belong at the end to keep the existing numbers.
        /// </summary>
        CalibrationCache,
        RGBCache,
        ColorProfileCache,
        ThumbnailCache,
        ProcessedThumbnailCache,
        PreviewCache,
        RAWCache,
        LCCCache,
        FocusMaskCache,
        TileCache,
        SpotCache,
        TileCacheOpenCL,
        MaskPrepareCache,
        PyramidCache,
    }
    
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_CallbackReturnValue
    {
        /// <summary>
        /// Continue is an alias of cbrvNULL, so both are 0 and cbrvAbort is 1; a status handler
        /// that leaves returnValue at zero has answered Continue.
        /// </summary>
        cbrvNULL,
        cbrvAbort,
        Continue = cbrvNULL
    }
                
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]    
    public enum IC_CallbackType
    {
        /// <summary>
        /// Implicit values 0 to 9, with cbtCompletedProcessingFile last at 9.
        /// </summary>
        cbtProxyCreated,
        cbtPreviewUpgraded,
        cbtProgress,
        cbtDone,
        cbtAborting,
        cbtAborted,
        cbtError,
        cbtWarning,
        cbtCallbackTest,
		cbtCompletedProcessingFile
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]    
    public enum IC_CanvasClip_t
    {
        /// <summary>
        /// Several names share values: canvasClipWarp and canvasClipWarpLoose are both 2,
        /// canvasClipWarpTight and canvasClipMask are both 3, so a switch cannot list both names of
        /// a pair.
        /// </summary>
        canvasClipNone = 1,
        canvasClipWarp = 2,
        canvasClipWarpLoose = 2,
        canvasClipWarpTight = 3,
        canvasClipMask = 3,

        /// <summary>
        /// The constraint values sit apart from the low clip modes, so one can be ORed onto a mode:
        /// canvasClipWarpTight | canvasClipConstrainFree = 3 | 0x100 = 0x103, while
        /// canvasClipConstrainValid adds nothing because it is 0.
        /// </summary>
        canvasClipConstrainValid = 0,
        canvasClipConstrainFree = 0x00000100,
        // How the crop is kept inside a distorted canvas, as the model names it.
        ClipUsing_Fast = 4,
        ClipUsing_PointOfView = 5,
        ClipUsing_LargestCropArea = 6
    }

    /// <summary>
    /// enable is an int rather than a bool. Each shift array is sent inline with 16 points, so it
    /// should be allocated with 16 entries before marshaling even when count is smaller.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_ChromAberCurve
    {
        public int enable;
        public int count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] RedShift;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] BlueShift;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_Clarity
    {
        public float amount;
        public float RGBAmount;
        public float structureAmount;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_ClarityMethod
    {
        clarityMethodNeutral,
        clarityMethodPunch,
        clarityMethodClassic,
        clarityMethodContrast,
        // The clarity methods as the model names them.
        Algorithm,
        ClassicAlgorithm,
        ClassicDLO,
        WarmDLO
    }


	/// <summary>
	/// Fields total 2 + 2 + 4 + 4 + 2 + 2 + 2 = 18 bytes; packing to 4 pads the end, so the
	/// marshaled size is 20 bytes.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
	[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
	public struct IC_ColorProfileCreate_t
	{
		public UInt16 processVer;
		public UInt16 processRev;
		
		public UInt32 pcs;
		public UInt32 flags;
		
		public UInt16 year, month, day;
	}
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_ColorProfileList
    {
        public Utf8Marshaled_IC_MAX_PATH profile1;
        public Utf8Marshaled_IC_MAX_PATH profile2;
        public Utf8Marshaled_IC_MAX_PATH profile3;
        public Utf8Marshaled_IC_MAX_PATH profile4;
        public Int32 count;
    }
    /// <summary>
    /// Holds four pointers inline. Their size follows the process, so the structure is 4 × 4 + 4 =
    /// 20 bytes in a 32-bit process and 4 × 8 + 4 = 36 bytes in a 64-bit one.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_ColorProfileListEx
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public IntPtr[] profiles;
        public Int32 count;
    }
    /// <summary>
    /// Two ints place the doubles at offsets 8 and 16 whatever the packing, for a total of 24
    /// bytes.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_CorrespondencePoint
    {
        public Int32 id;
        public Int32 type;
        public double x;
        public double y;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_CorrespondingImagePointsCfg
    {
        public Int32 mode;
        public float focalLength;
        public float aperture;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]    
    public enum IC_DrawPathFlags
    {
        /// <summary>
        /// The named values are distinct bits 1, 2 and 4, so they can be ORed, for example
        /// dpfNewPath | kIC_DrawPathFlagsKeepSettingsForNextPath = 5; kIC_DrawPathFlagsActivePath
        /// is an alias of dpfNewPath and adds no new bit.
        /// </summary>
        dpfNewPath = 1,
        dpfBrushArray = 2,
        kIC_DrawPathFlagsActivePath = dpfNewPath,
        kIC_DrawPathFlagsKeepSettingsForNextPath = 4
    }

    /// <summary>
    /// Gathers everything a file write needs: the destination path and format, encoding options,
    /// the output profile, metadata and the content-credential settings. The IPTC block and the
    /// guide array are embedded by value, which makes this a large structure to copy.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_FileDestination
    {
        public Utf8Marshaled_IC_MAX_PATH fileName;
        public IC_FileType fileType;			// Only JPEG and TIFF at this time.
        public IC_TiffCompression tiffCompression;
        public int TileDim;
        public int SkipThumbnail;
        public int bits;						// 8 or 16
        public int jpegQuality;					// 1 to 100
        public ulong fileSizeTargetInBytes;		// JPEG: the size to aim for; 0 for none.
        public Utf8Marshaled_IC_MAX_PATH destinationProfileOverride;		// ignored if empty.. ColorProfileOut profile will be used.
        public Int32 resolution;
        public IC_ResolutionUnit resolutionUnit;
        public ImageCoreBitmapHandle destBitmapHandle;	// Empty when the output goes to the file only.

        /// <summary>
        /// Handle fields are not copied into the structure's text data; they are references to
        /// objects that the caller created.
        /// </summary>
        public System.Runtime.InteropServices.SafeHandle xmpMetadata;
        public IC_IPTC_Fields iptc;
                        
        public bool includeNonDisplayedMetadata;
        public bool includeCameraMetadata;
        public bool includeGPSMetadata;
        public bool includeCropAsPath;
        public bool includeMasksAsAlphaChannels;

        /// <summary>
        /// Content credentials: whether to sign, the author's name (UTF-8) and whether the edits
        /// and activity go with them.
        /// </summary>
        public bool c2paSign;
        public System.Runtime.InteropServices.SafeHandle c2paAuthor;
        public bool c2paWithEdits;

        /// <summary>
        /// The display name of the embedded profile, as UTF-8 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] embeddedICCDisplayName;

        /// <summary>
        /// Sixteen name slots, each of the fixed-size UTF-8 type, are sent inline whether or not
        /// masks are written as alpha channels.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Utf8Marshaled_IC_MAX_CHANNEL_NAME[] alphaChannelNames;

        /// <summary>
        /// The guides array has room for 128 entries, so a numGuides above 128 cannot be backed by
        /// data sent in this structure.
        /// </summary>
        public int numGuides;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public IC_Guide[] guides;
    }
    
    /// <summary>
    /// Values are explicit from 0 to 9; IC_FileDestination.fileType takes one of them.
    /// </summary>
    public enum IC_FileType
    {
        ftBMP = 0,
        ftJPEG = 1,
        ftTIFF = 2,
        ftXMPSidecar = 3,
        ftJPEGXR = 4,
        ftJPEG2000 = 5,
        ftPNG = 6,
        ftDNG = 7,
        ftPSD = 8,
        IC_FileTypePsb = 9
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_FilmGrains
    {
        public float amount;
        public float density;
        public float granularity;
        public IC_FilmTypes filmType;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_FilmTypes
    {
        /// <summary>
        /// Values are explicit from 0 to 11, so the two groups of names share one number range
        /// without overlap.
        /// </summary>
        filmFineGrain = 0,
        filmSilverRich = 1,
        filmSoft = 2,
        filmCubicGrain = 3,
        filmTabularGrain = 4,
        filmHarsh = 5,
        // The film grain types as the model names them.
        NoFilm = 6,
        Fine = 7,
        Focused = 8,
        Defined = 9,
        Modern = 10,
        Sharp = 11
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]    
    public enum IC_FlipCanvas_t
    {
        /// <summary>
        /// Horizontal and vertical are separate bits, so flipping both ways is flipCanvasH |
        /// flipCanvasV = 3.
        /// </summary>
        flipCanvasNone = 0,
        flipCanvasH = 0x01,
        flipCanvasV = 0x02
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_GradationCurve
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] points;
        public int count;
		public IC_POINTF StartPoint;
		public IC_POINTF EndPoint;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_GradationCurves
    {
        public IC_GradationCurve curveX;
        public IC_GradationCurve curveR;
        public IC_GradationCurve curveG;
        public IC_GradationCurve curveB;
        public IC_GradationCurve curveL;
    }
    
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_HistogramExposureData
    {
        /// <summary>
        /// Five tick-mark slots are sent inline, with count beside them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public IC_TickMarks[] TickMarks;
        public int count;
    }

    /// <summary>
    /// The four channel histograms arrive as raw pointers rather than arrays, so reading them needs
    /// Marshal copying or unsafe code.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_HistogramInfo
    {
        public int width;
        public int height;
        public IntPtr histogramL;
        public IntPtr histogramR;
        public IntPtr histogramG;
        public IntPtr histogramB;
    }
    
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_HistogramType
    {
        /// <summary>
        /// Explicit values 0 to 6; htCurvesLuma was given 6 and not placed next to htCurves.
        /// </summary>
        htLevels = 0,
        htCurves = 1,
        htLevelsSeparate = 2,
        htCurvesSeparate = 3,
        htFinal = 4,
        htCapture = 5,
        htCurvesLuma = 6
    }

    /// <summary>
    /// All text fields are fixed byte buffers sent inline. Adding up their sizes (31 buffers of 256
    /// bytes, 5 of 2048, 1 of 8192, 2 of 512, plus 8 and 16) with the two ints gives 27,424 bytes.
    /// Every array must be allocated at its declared length even when the field is empty.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_IPTC_Fields
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Title;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Category;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
        public Byte[] SupplementalCategories;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8192)]
        public Byte[] Keywords;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Instructions;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] DateCreated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] TimeCreated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Author; // Creator
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] AuthorsPosition; // CreatorJobTitle
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] City;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] State;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Country;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CountryCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Location;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] TransmissionReference;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Headline;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Credit;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Source;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public Byte[] CopyrightNotice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
        public Byte[] Description;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] DescriptionWriter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] EditStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
        public Byte[] SubjectReference;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] FixtureIdentifier;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
        public Byte[] Contact; // 2008: CreatorContactInfo, older: Contact
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiAdrExtadr; // CreatorContactInfo Address
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiAdrCity; // CreatorContactInfo City
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiAdrRegion; // CreatorContactInfo Region
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiAdrPcode; // CreatorContactInfo Postal Code
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiAdrCtry; // CreatorContactInfo Country
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiTelWork; // CreatorContactInfo Phone 1
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiEmailWork; // CreatorContactInfo Email
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] CiUrlWork; // CreatorContactInfo URL
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
        public Byte[] Scene;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] IntellectualGenre;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public Byte[] RightsUsageTerms;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Url;
        /// <summary>
        /// Rating and Urgency are the only numeric fields. They fall at offset 26,392, which is a
        /// multiple of 4, so no padding is inserted before them.
        /// </summary>
        public int Rating;
        public int Urgency;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] Label;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] GettyPersonality;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] GettyOriginalFilename;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] GettyParentMEID;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]    
    public enum IC_ImageFileConfiguration
    {
        IC_ImageFileAll = 0,
        IC_ImageFileBriviVelLE = 1,
        IC_ImageFileBriviVelDB = 2,
        IC_ImageFileBriviVelPro = 3
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_InfoBlockType
    {
        /// <summary>
        /// Implicit values 0 to 3.
        /// </summary>
        infbCommon,
        infbRanges,
        infbDefaults,
        infbMetaData
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_JobBitmap
    {
        /// <summary>
        /// A delegate stored here is turned into a function pointer when the structure is
        /// marshaled. The delegate object must stay referenced in managed code until native code
        /// can no longer call it.
        /// </summary>
        public ICPStatusCallback statusCallback;
        public IntPtr argContext;

        /// <summary>
        /// The job settings are embedded by value, so each job structure carries its own copy of
        /// the crop, threshold and profile settings.
        /// </summary>
        public IC_JobSettings jobSettings;

        public IC_ProcessQuality quality;		// ignored for version 1.14.1 (always rfNone)
        public int targetId;
        public bool overlay;			// no longer used.
        public int hintMask;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_JobHistogram
    {
        /// <summary>
        /// Same callback and context pair as IC_JobBitmap, followed by the shared settings and the
        /// kind of histogram wanted.
        /// </summary>
        public ICPStatusCallback statusCallback;
        public IntPtr argContext;

        public IC_JobSettings jobSettings;
        public IC_HistogramType histogramType;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_JobReadout
    {
        public ICPStatusCallback statusCallback;
        public IntPtr argContext;
        public IC_JobSettings jobSettings;
        public IC_SampleType sampleType;		// reserved.. set to (sampleClosest=0)
        /// <summary>
        /// x and y give the readout position, read under the same cropIsRelative convention as the
        /// job settings this structure carries.
        /// </summary>
        public float x, y;
        public int sampleSize;					// 0 or between 1 and IC_Readout_max_samplesize
        public int pinId;						// negative indicates move ->
        public int targetId;
        public bool failIfNotCached;				// Fail if no thumbnail or preview cached for the specified file (don't render a new one in the background).
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_JobSettings
    {
        /// <summary>
        /// Two fixed path fields make up most of this structure's size, and four bools each marshal
        /// as 4 bytes.
        /// </summary>
        public bool cropIsRelative;
        public float cropCenterX, cropCenterY, cropWidth, cropHeight, cropScale;
        public float cropScaleView;
        public bool thresholdTestUpper;
        public bool thresholdTestLower;
        // Focus Mask
        public bool showFocusMask;
        // Color Correction In Preview Mode
        public bool colorCorrectionInPreviewMode;
        public IntPtr localAdjustShowHdl;
        public Utf8Marshaled_IC_MAX_PATH colorProfileOut;	// non-empty to enable output color profile correction.
        public Utf8Marshaled_IC_MAX_PATH colorProfileScreen;
        public float screenDPI;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]    
    public enum IC_KeystoneFlags : uint
    {
        /// <summary>
        /// Distinct bits for IC_KeystoneRaw.flags, which is declared as a plain UInt32 of the same
        /// width, so these values are cast when stored there.
        /// </summary>
        keystoneFlagNone = 0x00,
        keystoneFlagIgnoreFocalLength = 0x01,
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]    
    public enum IC_KeystoneMode : uint
    {
        keystoneModeHV = 0,	// 'amount' is both horizontal and vertical.
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_KeystonePar
    {
        public float par1;
        public float par2;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_KeystoneRaw
    {
        public float tiltX;
        public float tiltY;
        public float fLen;
        public float aspect;
        public float amount;
        public UInt32 flags;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_LCCInfo
    {
        public int formatVersion;
        public float redMean;
        public float greenMean;
        public float blueMean;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_LccCreateFlags
    {
        /// <summary>
        /// LCC_CREATE_ALL is 0, the empty set, and the two option bits can be combined:
        /// LCC_CREATE_SKIP_DUST | LCC_CREATE_TECHNICAL_CAM = 0x03.
        /// </summary>
        LCC_CREATE_ALL = 0,
        LCC_CREATE_SKIP_DUST = 0x01,		///<  create the LCC without dust removal.
        LCC_CREATE_TECHNICAL_CAM = 0x02 	///<  subsequently ignore lens selection for lens color calibration and flat field files (technical cameras).
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_LccOpenFlags
    {
        /// <summary>
        /// The bits are 0x01, 0x02, 0x08 and 0x10, with Silent declared last but taking 0x02; for
        /// example LCC_OPEN_INFO | Silent = 0x03.
        /// </summary>
        LCC_OPEN_ALL = 0,
        LCC_OPEN_INFO = 0x01,
        LCC_OPEN_NO_LEGACY = 0x08,	///<  loads the LccInfo from new .lccinfo file and fails if missing.
        LCC_OPEN_CACHED = 0x10,	///<  ignore 'flags' value saved in .LCC when opening.. use current LCC cache definition. 
        Silent = 0x02	///<  reports no errors while opening.
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_LensChromaFringing
    {
        /// <summary>
        /// The six counts come first and the six 16-point arrays after them, in the same
        /// red-then-blue order. Each array is sent inline at full length, so it should be allocated
        /// with 16 entries even when its count is smaller.
        /// </summary>
        public int redShiftCount;
        public int redRaCount;
        public int redStrengthCount;
        public int blueShiftCount;
        public int blueRaCount;
        public int blueStrengthCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] RedShift;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] RedRa;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] RedStrength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] BlueShift;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] BlueRa;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] BlueStrength;
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_LensCurves
    {
        /// <summary>
        /// Ten validity flags come first, each marshaled as a 4-byte BOOL, followed by the curve
        /// structures embedded by value. A caller should read a curve only when its matching valid
        /// flag is set.
        /// </summary>
        public bool validColorCast;
        public bool validLccLightFalloff;
        public bool validLccDustRemoval;
        public bool validLccOpticCenter;
        public bool validPurpleFringing;
        public bool validChromAberCurve;
        public bool validChromaFringing;
        public bool validLensGeometricAberration;
        public bool validLensLightFalloff;
        public bool validLensRadialBlur;
        public IC_LensOpticCenter lensOpticCenter;
        public IC_ChromAberCurve chromAberCurve;
        public IC_LensChromaFringing lensChromaFringing;
        public IC_LensGeometricAberration lensGeometricAberration;
        public IC_LensLightFalloff lensLightFalloff;
		public IC_LensRadialBlur lensRadialBlur;
		/// <summary>
		/// The two default flags come after the embedded structures, so their offsets depend on the
		/// sizes of all the lens types above them.
		/// </summary>
		public bool defaultApplyColorCast;	// Color Cast default value.
		public bool defaultApplyPurpleFringing;	// Purple Fringing default value.
    }
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_LensGeometricAberration
    {
        /// <summary>
        /// enable is an int, like IC_ChromAberCurve.enable. The Shift array is sent inline with 16
        /// points whatever count says, and cropType and scale follow it in the layout.
        /// </summary>
        public int enable;
        public float amount;
        public int count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] Shift;
        public IC_SetCropType cropType;
		public float scale;
    }
}
