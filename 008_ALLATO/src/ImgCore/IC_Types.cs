using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_Result
    {
        /// <summary>
        /// Members without an explicit value count on from the one before, so resOK is 0 and
        /// resCoordinateOutsideImage is 63. Inserting or reordering a member shifts every later
        /// code and breaks agreement with the native engine; add new ones only at the end of this
        /// run.
        /// </summary>
        resOK = 0, // No error has occured
        resError, // Unexpected, unknown error
        resProxyNotFound, // Projects only: No proxy file could be located
        resCreatingProxy, // Image not yet ready. Proxy generation in progress
        resInvalidParameter, // One or more parameters are invalid
        resStaticInitNotCalled, // The static IC_Init must called before calling other API functions
        resCustomString, // Function succeeded but returned a custom string
        resInvalidProcessorRef, // The specified processor handle was invalid
        resInvalidBitmapRef, // The specified bitmap handle was invalid
        resInvalidCameraCoreObject, // The specified camera core is invalid
        resCallbackMustBeSet, // Calling the function, requires a valid callback
        resQualityUnavailable, // The requested process quality was unavailable, often caused by a thumbnail rescale from a proxy file rather than from full resolution
        resFileAlreadyExists, // Cannot create this file, since it already exists
        resFileError, // Cannot save the specified file
        resFileOpenError, // Cannot open the specified file, probably because it was not found
        resMissingSource, // IC_Eval requires a valid source path
        resNotCached, // The specified image was not cached
        resProcessorIsBusy, // The sepcified IC_Processor is busy with an earlier operation
        resAborted, // The function was aborted by a user initiated event, like pressing cancel
        resCouldNotLoadRawData, // The raw file was corrupted or BriviVel could not understand the file. Try opening the raw file directly in the BriviVel App
        resInvalidProxyFile, // The project proxy was corrupted
        resProxyOpenError, // The project proxy file could not be opened for reading, perhaps due to missing permissions, or was missing
        resRawFileNeedsPadding, // The raw file was corrupt, perhaps because the camera powered off during capture
        resTooFewColorProfiles, // BriviVel matrices didn't contain sufficient color profiles for processing
        resBitmapRefAlreadyInUse, // This particular bitmap was already in use
        resMissingDestination, // IC_Eval require a valid destination path
        resProfileError, // The input profile was invalid
        resCropMustBeRelative, // The specified crop rectangle was either not set, or its position is outside of the image
        resLCCAlreadyLoaded, // A Lumendata file for the specified camera & lens is already loaded using ICD_LoadLCC
        resWriteFailed, // BriviVel could not write all the bytes to the disk. Do you have sufficient disk space?
        resProxyGenerationInProgress, // Returned by IC_Eval/IC_PrerenderPreview if the proxy is currently being generated
        resNoRGBValueAvailableWhenUsingCMYK, // If CMYK output is used, it's not possible to retrieve the RGB values, since the bitmap will be CMYK.
        resProcessToDNGNotSupported, // Processing to DNG is not supported
        resPackageFileIncompatibleVersion, // If IC_OpenPackage can't read the file due to an incompatible version
        resUnsupportedFile, // If IC_GetPreviewLCC cannot calculate the LCC data for this image. Usually this error occurs when using our mono cameras.
        resIllegalDimensions, // Correction data has illegal dimensions.
        resIllegalBitsPerSample, // Correction data has illegal bits per sample.
        resIllegalICCprofile, // Correction data has illegal ICC profile.
        resIllegalSamplesPerPixel, // Correction data has illegal samples per pixel.
        resIllegalPlanarConfiguration, // Correction data has illegal planar configuration.
        resInvalidDNGFile, // The DNG file does not contain BriviVel correct raw data.
        resFocusMaskError, // Focus mask cannot be generated.
        resFocusMaskProxyGenerationInProgress, // Proxy generation is in progress. Focus mask cannot be returned.
        resFunctionObsolete, // Function is obsolete and can no longer be used.
        resFileNeedsUpgrade, // File was created by a newer version of BriviVel and needs to be upgraded.
        resLCCClipped, // Returned by IC_OpenCC/Engine/Adjustment if the correction matrix contains clipped (highlight) LCC data
        resLCCUnderexposed, // Returned by IC_OpenCC/Engine/Adjustment if the correction matrix contains underexposed (shadow) LCC data
        resLCCBadSpots, // Returned by IC_OpenCC/Engine/Adjustment if the correction matrix contains a black spot in the data. A single bad pixel in the proxy file could be the cause.
        resInsufficientProcessingPower, // Returned by IC_Open... if proxy needed or missing and the RAW file is too large to be preview generated with insufficient processing power.
        resUnsupportedOffline, // Returned if attempted to use network file which PS design does not support.
        resProxyTooOld, // The proxy file is too old but we can read version 5.x and newer proxy files or DNG files instead.
        resUnsupportedEngine, // Calling an engine specific feature on an engine which doesn't support/implement it.
        resProxyDoesNotMatchRAW, // Proxy file doesn't match RAW file
        resFocusMeterNoRect, // Returned by IC_GetFocalPointInfo if camera doesn't provide any information for the given type (no AF-Target).
        resFocusMeterUnsupportedCamera, // Returned by IC_GetFocalPointInfo if camera doesn't support the given query type.
        resFocusMeterUnsupportedFirmware, // Returned by IC_GetFocalPointInfo if camera supports the query, but the firmware doesn't.
        resPreloadError, // Preloading of file not possible due to lack of support in camera model, can use ICD_GetRawSupport() for supportPreload field
        resHistogramError, // Histogram calculation failed
        resCalibrationError, // ICD_GetPreviewMacPos returned error while doing the phase calibration (used if haveCalibrationStatus is set in IUR_CalculationResult)
        resXMPError, // XMP file could not be accessed
        resMaskError, // general mask error
        resMaskHandleError, // invalid mask handle
        resCoordinateOutsideCrop, // IC_MapCoordinates could not be calculated due to the requested coordinate being outside the cropped image
        resCoordinateOutsideImage, // IC_MapCoordinates could not be calculated due to the requested coordinate being outside the coordinate system

        /// <summary>
        /// The codes jump to 1000 here, so values 64 to 999 are unused. A range check against
        /// resCoordinateOutsideImage would miss these codes.
        /// </summary>
        resUnsupported = 1000, // The function is unsupported
        resItemNotFound = 1001, // Item not found
        icresMaskImageInteractiveMode = 1002 // A drawing call ran on the interactive mask image; not an error
    };

    // Local Adjustment (BriviVel Engine)
    [Flags]
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_LensType
    {
        /// <summary>
        /// Each value is matched to a native integer, so keep the numbers as they are.
        /// </summary>
        UnsupportedLens = 0,
        GenericLens = 1,
        FromFileLens = 2,
        PrimeLens = 3,
        ZoomLens = 4,
        FixedLens = 5,
        ShiftTiltLens = 6,
        Fisheye = 7,
        Aerial = 8,
        Detect = 9
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LensInformation
    {
        // The name of the camera. Example: Canon EF 200mm f/1.8L
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string longName;
        // The normalized shorter name of the camera. Example: Canon EF 200mm f/1.8L
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string shortName;
        // Brand name. Example: Canon
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string brand;
        // Lens ID for the lens
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string lensID;
        // Internal revision ID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string revisionID;
        // The main date of the Lumendata file
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string revisionDate;
        // The main time of the Lumendata file
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string revisionTime;
        // Lens type (zoom/prime/fisheye/fixed), used for UI visualization
        public IC_LensType lensType;
        // The camera has technical capabilities and is not a standard camera
        public bool technicalCamera;
        // This lens has the aperture property
        public bool apertureDependent;
        // This lens has the focal length property
        public bool focalLengthDependent;
        // This lens has the focal distance property
        public bool focalDistanceDependent;
        // This lens has the shift property
        public bool shiftDependent;
        // This lens has the shift direction property
        public bool shiftDirectionDependent;
        // This lens has the tilt property
        public bool tiltDependent;
        // This lens has the tilt direction property
        public bool tiltDirectionDependent;

        // The minimum aperture
        public float apertureMin;
        // The maximum aperture
        public float apertureMax;
        // The minimum focal length
        public float focalLengthMin;
        // The maximum focal length
        public float focalLengthMax;
        /// <summary>
        /// Min/max pairs follow the same order as the Dependent flags above: focal distance, shift,
        /// shift direction, tilt and then tilt direction.
        /// </summary>
        public float focalDistanceMin;
        public float focalDistanceMax;
        public float shiftMin;
        public float shiftMax;
        public float shiftDirectionMin;
        public float shiftDirectionMax;
        public float tiltMin;
        public float tiltMax;
        public float tiltDirectionMin;
        public float tiltDirectionMax;
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LensLightFalloff
    {
        /// <summary>
        /// The int enable flag is nonzero to switch the correction on. The count field gives how
        /// many of the 16 Falloff points are used.
        /// </summary>
        public int enable;
        public float amount;
        public int count;
        /// <summary>
        /// A ByValArray is copied inline, so before marshalling to native the array must hold
        /// exactly 16 entries, even when count is smaller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] Falloff;
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LensOpticCenter
    {
        /// <summary>
        /// The int enable flag is nonzero to use x and y as the optical centre.
        /// </summary>
        public int enable;
        public float x;
        public float y;
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LensRadialBlur
    {
        public int enable;
        public float amount;
        /// <summary>
        /// The count field tells how many entries of each 16-slot array are used, and both arrays
        /// share that count.
        /// </summary>
        public int count;
        /// <summary>
        /// Radial and Transverse must each be allocated with exactly 16 points for marshalling, and
        /// index i in one pairs with index i in the other.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] Radial;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public IC_POINTF[] Transverse;
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LensSetting
    {
        /// <summary>
        /// The fields run in the same order as the Min/Max ranges in IC_LensInformation, plus
        /// shiftX and shiftY at the end.
        /// </summary>
        public float aperture;
        public float focalLength;
        public float focalDistance;
        public float shift;
        public float shiftDirection;
        public float tilt;
        public float tiltDirection;
        public float shiftX;
        public float shiftY;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LivePreviewSettings
    {
        /// <summary>
        /// livePreviewImage is an unmanaged buffer whose byte length is given in
        /// livePreviewImageSize. The memory behind the pointer is not tracked by the marshaller, so
        /// it must stay valid for the whole native call.
        /// </summary>
        public IntPtr livePreviewImage;
        public uint livePreviewImageSize;
        public uint livePreviewRequestHeight;
        public uint livePreviewRequestWidth;
        public float isoGain;
        /// <summary>
        /// The whiteBalance field is read only when useCustomWhitebalance is true. Both bools
        /// marshal as 4 bytes.
        /// </summary>
        public bool useCustomWhitebalance;
        public IC_RGB32F whiteBalance;
        public bool useBilinearInterpolation;
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LocalAdjustCfg
    {
        /// <summary>
        /// maskHdl is an opaque native handle passed through unchanged. The nested structs below
        /// are laid out inline, so their sizes set the offsets of every later field.
        /// </summary>
        public IntPtr maskHdl;
        public float exposure;
        public float contrast;
        public float brightness;
        public float saturation;
        public IC_RGB32F whiteBalance;
        public float highlightRecovery;
        public float shadowRecovery;
        public IC_GradationCurves gradationCurves;
        /// <summary>
        /// The enum marshals as a 4-byte int, so Classic is sent as 0, Smooth as 1 and Edges as 2.
        /// </summary>
        public IC_SharpeningMethod USMMethod;  // ignored on Windows if IC_SetSharpeningMask has been called.
        public float USMAmount;
        public float USMRadius;
        public float USMThreshold;
        public float USMHaloControl;
		public float noiseReductionAmount;
        /// <summary>
        /// This field is an int, while the nearby amounts are floats.
        /// </summary>
        public int detailsAmount;
        public float lensPurpleFringingAmount;
        public IC_Clarity clarityParams;
        public IC_Moire moire;
        public OC_ColorCorrectionList colorCorrectionList;
        public IC_RGB32F dehazeColor;
    };

    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_MaskCoverType
    {
        /// <summary>
        /// The values jump from 2 to 101 and 102; the Quick variants mirror Clone and Heal at an
        /// offset of 100.
        /// </summary>
        maskCoverNone = 0,
        maskCoverClone = 1,
		maskCoverHeal = 2,
		maskCoverCloneQuick = 101,
		maskCoverHealQuick = 102
    };
    
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_MaskCoverParameters
    {
        /// <summary>
        /// The count field says how many point pairs src_pos and dst_pos hold.
        /// </summary>
        public IC_MaskCoverType type;
        public uint count;
        /// <summary>
        /// Each array is declared with room for one inline point, so each must be allocated with
        /// exactly one element for marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IC_POINTF[] src_pos;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IC_POINTF[] dst_pos;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_MaskLoadFlags
    {
        /// <summary>
        /// MASK_OPEN_INTERNAL is 0, so it is the result when no other bit is set, and it cannot be
        /// tested with a bitwise AND.
        /// </summary>
        MASK_OPEN_INTERNAL = 0x0000,  // Open a mask from a file in the internal format
        MASK_OPEN_EXTERNAL = 0x1000   // Open a mask from a file in an external format, 
                                      // default format is J2K.
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_MaskSaveFlags
    {
        /// <summary>
        /// The values are distinct bits, 1, 2 and 4, so they can be combined with OR. For example,
        /// FAST together with COMPAT gives 5.
        /// </summary>
        MASK_SAVE_FAST = 0x0001,  // Use fast compression for speed.
        MASK_SAVE_RECOMPRESS = 0x0002, // Recompress tiles with high compression ratio, for 
                                       // determinate file size.        
        MASK_SAVE_COMPAT = 0x0004 // JPEG 2000 compatibility mode         
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_Moire
    {
        /// <summary>
        /// amount is a float and radius is an int, in that order, matching the native struct.
        /// </summary>
        public float amount;
        public int radius;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_POINTF
    {
        /// <summary>
        /// This point type is used as the element of many fixed inline arrays, so it must stay
        /// exactly two 4-byte floats, 8 bytes in all.
        /// </summary>
        public float x;
        public float y;

        public float X => x;

        public float Y => y;

        public System.Drawing.PointF ToPointF() => new System.Drawing.PointF(x, y);

        public System.Windows.Vector ToVector() => new System.Windows.Vector(x, y);
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_ProcessQuality
    {
        /// <summary>
        /// The order runs from highest to lowest quality, 0 to 6, so a lower number means better
        /// output.
        /// </summary>
        pqBest = 0,
        pqPreview_highres,
        pqPreview,
        pqPreview_lowres,
        pqThumbnail,
        pqThumbnail_lowres,
        pqThumbnail_embedded,
        Quality = pqBest
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_ResizeCropType
    {
        /// <summary>
        /// The explicit values 0 to 4 are what the engine receives.
        /// </summary>
        rcKeepAspect = 0,
        rcKeepWidth = 1,
        rcKeepHeight = 2,
        rcKeepArea1 = 3,
        rcKeepArea2 = 4
    };

    // Global (BriviVel Base)
    public enum IC_ResolutionUnit
    {
        /// <summary>
        /// The values 0, 1 and 2 are passed to native code, so keep them fixed.
        /// </summary>
        ruMillimeter = 0,
        ruCentimeter = 1,
        ruInch = 2,
        IC_CM = ruCentimeter,
        IC_INCH = ruInch,
        IC_ORIGINAL = 3
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_SampleType
    {
        // original levels controls sample
        stLevels = 0,
        // original curves controls sample
        stCurves, 

        // post levels controls sample properties
        stLevelsSeparate, 
        // post curves controls sample properties
        stCurvesSeparate, 

        // post everything processing
        stFinal, 

        // original image (levels & curves are ignored)
        stCapture, 

        // post levels controls (rgb) and post curves controls on luma
        stCurvesLuma
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_SensorGeometry
    {
        /// <summary>
        /// The sensor size is given in raw pixels, while rawPixelWidth and rawPixelHeight are
        /// floats describing each pixel.
        /// </summary>
        public uint rawWidth;
        public uint rawHeight;
        public float rawPixelWidth;
        public float rawPixelHeight;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_SetCropType
    {
        /// <summary>
        /// The values jump from 1 to 100, so 2 to 99 are unused.
        /// </summary>
        sctDefault = 0,
        sctDefaultV4 = 1,
        // Obsolete
        sctRAW = 100,
        /// <summary>
        /// sctScaled to sctFull continue at 101, 102 and 103 after sctRAW.
        /// </summary>
        sctScaled = 101,
        sctLarge = 102,
        sctFull = 103,
        // The crop constraints as the model names them.
        ICT_FreeTransform = 200,
        ICT_Orthogonal = 201,
        ICT_OrthogonalPortrait = 202,
        ICT_OrthogonalLandscape = 203,
        ICT_OrthogonalUseCallbackPortrait = 204,
        ICT_OrthogonalUseCallbackLandscape = 205
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_SharpeningMethod
    {
        /// <summary>
        /// These are sent as ints 0 to 2, and IC_LocalAdjustCfg.USMMethod uses this type.
        /// </summary>
        Classic = 0,
        Smooth = 1,
        Edges = 2,
        IC_SMETHOD_STANDARD = Classic
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_SizeF
    {
        /// <summary>
        /// Sizes use floats, unlike the uint dimensions in IC_SensorGeometry.
        /// </summary>
        public float width;
        public float height;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_TechnicalProcessingMethod
    {
        /// <summary>
        /// The members count on from 0, so ictpmReproFilmPositives is 3.
        /// </summary>
        ictpmPhotography = 0,
        ictpmScientific,
        ictpmReproFilmNegatives,
        ictpmReproFilmPositives
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_TestParams
    {
        /// <summary>
        /// This int is treated as a flag, nonzero to use the option.
        /// </summary>
        public int useCamCoreMatrix;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_ThreadPriority
    {
        /// <summary>
        /// The members count on from tpIdle = 0 up to tpHighest = 5, so a higher number means a
        /// higher priority.
        /// </summary>
        tpIdle = 0,
        tpLowest,
        tpLower,
        tpNormal,
        tpHigher,
        tpHighest
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_TickMarks
    {
        /// <summary>
        /// Both fields are ints: position is where the mark sits and value is the label shown
        /// there.
        /// </summary>
        public int position;
        public int value;
    };

    // Global (BriviVel Base)
    public enum IC_TiffCompression
    {
        /// <summary>
        /// tcLZW is 1 and tcZip is 2.
        /// </summary>
        tcNone = 0,
        tcLZW,  // LZW
        tcZip   // Adobe Deflate (RFC 1979)
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_UndoCmd
    {
        /// <summary>
        /// The members count on from 0 to 4, and the native side matches them by number.
        /// </summary>
        undoQuery = 0,
        undoClear,
        undoDo,
        undoUndo,
        undoRedo
    };

    // Local Adjustment (BriviVel Engine)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_UndoStatus
    {
        /// <summary>
        /// Each bool marshals as 4 bytes, so this struct takes 8 bytes.
        /// </summary>
        public bool canUndo;
        public bool canRedo;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_Vignetting
    {
        /// <summary>
        /// The int enable flag is nonzero to apply the vignette. The nested center and shape types
        /// set the offsets of lightAmount, x and y.
        /// </summary>
        public int enable;
        public IC_ArtEffectCenter center;
        public IC_ArtEffectShape shape;
        public float lightAmount;
        public float x;
        public float y;
    };

    // Global (BriviVel Base)
    public enum IC_bwFlags
    {
        /// <summary>
        /// bwFlagSplittone is bit 1 and bwFlagNone is 0.
        /// </summary>
        bwFlagNone = 0,
        bwFlagSplittone = 1
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [Flags]
    public enum IC_crashGuardFlags : uint
    {
        /// <summary>
        /// The enum is backed by uint so the high bits 0x80000000 and 0x40000000 can be expressed.
        /// </summary>
        none = 0x0,
        access_violation = 0x1,
        no_read_violation = 0x80000000,
        no_execution_violation = 0x40000000,
        /// <summary>
        /// This value is all 32 bits set, so it contains every other flag.
        /// HasFlag(access_violation) is true for it.
        /// </summary>
        no_exception = 0xffffffff,
    };
}
