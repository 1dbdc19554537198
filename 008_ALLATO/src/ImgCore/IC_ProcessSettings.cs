using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    /// <summary>
    /// Everything the engine needs to render one image: crop, keystone, the global and per-layer
    /// adjustments, colour profiles, overlays, watermark and output sharpening. The fields are the
    /// ones the wrappers fill and read.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_ProcessSettings
    {
        public const int LocalAdjustCount = 16;

        public bool cropIsRelative;
        public float cropCenterX, cropCenterY, cropWidth, cropHeight, cropScale;
        public float cropScaleView;
        public bool activeCropIsRelative;
        public float activeCropCenterX, activeCropCenterY, activeCropWidth, activeCropHeight;
        public IC_KeystoneRaw geometryKeystone;

        public IC_ImageProcessSettings imageProcessSettings;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LocalAdjustCount)]
        public IC_LocalAdjustCfg[] localAdjust;
        public IC_RetouchingSettings retouchingSettings;
        public Utf8Marshaled_IC_MAX_PATH filmCurve;

        public IC_ColorProfileList colorProfileList;
        public int colorICCRenderingIntent;
        public int colorICCRenderingQuality;
        public OC_ColorCorrectionList colorCorrectionList;
        public bool colorCorrectionInPreviewMode;

        public bool thresholdTestUpper;
        public bool thresholdTestLower;
        public bool showFocusMask;
        public float screenDPI;
        public int tileDimension;

        public IntPtr localAdjustShowHdl;
        public IC_RGB32 localAdjustShowColor;
        public byte localAdjustShowAlpha;
        public IC_MaskDisplayType localAdjustMaskDisplayType;

        public IC_outputSharpeningCtrl outputSharpeningCtrl;
        public IC_SharpeningMethod outputSharpeningMethod;
        public float outputSharpeningAmount;
        public float outputSharpeningRadius;
        public float outputSharpeningThreshold;
        public float outputSharpeningViewingDistance;

        public bool proofMode;
        public IC_FileType proofFileType;
        public int proofBits;
        public int proofJpegQuality;

        public ImageCoreBitmapHandle watermarkImageReference;
        public int watermarkImageCacheId;
        public float watermarkOpacity;
        public float watermarkProportionalScale;
        public float watermarkVerticalPosition;
        public float watermarkHorizontalPosition;

        public IC_BitmapOverlay overlays0, overlays1, overlays2, overlays3, overlays4, overlays5, overlays6, overlays7;
        public IC_BitmapOverlay overlays8, overlays9, overlays10, overlays11, overlays12, overlays13, overlays14, overlays15;
        public int overlaysCount;

        /// <summary>
        /// Settings with every inline array allocated at the size the engine expects; the engine's
        /// defaults are then filled in by IC_GetDefaultProcessSettings.
        /// </summary>
        public static IC_ProcessSettings CreateDefault()
        {
            var settings = new IC_ProcessSettings
            {
                localAdjust = new IC_LocalAdjustCfg[LocalAdjustCount],
                colorCorrectionList = new OC_ColorCorrectionList { corrections = new OC_ColorCorrection[32] },
                retouchingSettings = new IC_RetouchingSettings { layers = new IC_RetouchingLayer[IC_RetouchingSettings.LayerCount] },
            };
            return settings;
        }

        public IC_LocalAdjustCfg GetLocalAdjustmentsSettings(int argIndex)
        {
            return localAdjust[argIndex];
        }

        public void SetLocalAdjustmentsSettings(int argIndex, ref IC_LocalAdjustCfg argSettings)
        {
            localAdjust[argIndex] = argSettings;
        }

        /// <summary>
        /// The mask of the local adjustment at this index; the handle must stay open while the
        /// settings are used.
        /// </summary>
        public void SetLocalAdjustmentsMaskHandle(int argIndex, LocalAdjustmentsMaskHandle argMask)
        {
            localAdjust[argIndex].maskHdl = argMask.DangerousGetHandle();
        }
    }

    /// <summary>
    /// The global adjustments that are not crop, colour management or output.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_ImageProcessSettings
    {
        public int rawWidth;
        public int rawHeight;
        public IC_SharpeningMethod USMMethod;
        public float USMAmount;
        public float USMRadius;
        public float USMThreshold;
        public float USMHaloControl;
        public IC_RGB32F dehazeColor;
        public IC_DenoiseParameters denoiseParams;
        public IC_LensRadialBlur lensRadialBlur;
        public bool lensDiffractionBlur;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_DenoiseParameters
    {
        public IC_DenoiseMethod denoiseMethod;
        public Utf8Marshaled_IC_MAX_PATH aiDenoiseFilePath;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_DenoiseMethod
    {
        Standard = 0,
        ICDenoise_ISO_CLAHE = 1,
        IC_DENOISE_AI = 2,
        ICDenoise_Default = Standard
    }

    /// <summary>
    /// How the mask named by localAdjustShowHdl is drawn over the image.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_MaskDisplayType
    {
        COLOR_OVERLAY = 0,
        MONO_TRANSPARENT = 1,
    }

    /// <summary>
    /// Portrait retouching: the masks of each face layer and the two protection masks.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_RetouchingSettings
    {
        public const int LayerCount = 16;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LayerCount)]
        public IC_RetouchingLayer[] layers;
        public LocalAdjustmentsMaskHandle blemishProtectionMask;
        public LocalAdjustmentsMaskHandle strayHairProtectionMask;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_RetouchingLayer
    {
        public IC_RetouchingMask blemishRemoval;
        public IC_RetouchingMask faceSkinEvening;
        public IC_RetouchingMask darkCirclesReduction;
        public IC_RetouchingMask faceSculpting;
        public IC_RetouchingMask teethWhitening;
        public IC_RetouchingEyeMask eyeBrightLeft;
        public IC_RetouchingEyeMask eyeBrightRight;
        public IC_RetouchingMask bodySkinEvening;
        public IC_RetouchingMask faceSkinTone;
        public IC_RetouchingMask bodySkinTone;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_RetouchingMask
    {
        public LocalAdjustmentsMaskHandle maskHdl;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_RetouchingEyeMask
    {
        public LocalAdjustmentsMaskHandle irisMaskHdl;
        public LocalAdjustmentsMaskHandle scleraMaskHdl;
    }

    /// <summary>
    /// The retouching masks a face layer can hold.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_RetouchingMaskType
    {
        BlemishRemoval,
        FaceSkinEvening,
        DarkCirclesReduction,
        FaceSculpting,
        TeethWhitening,
        EyeBrightLeftIris,
        EyeBrightLeftSclra,
        EyeBrightRightIris,
        EyeBrightRightSclra,
        BodySkinEvening,
        FaceSkinTone,
        BodySkinTone,
        // The masks of the tone bands (T1 to T5), blemish (B, B2 with the neck), skin evening (S, S2
        // with the neck), stray hair (H), and the smoothing, spot cleaning and sharpening masks.
        IC_RetouchingMaskTypeT1,
        IC_RetouchingMaskTypeT2,
        IC_RetouchingMaskTypeT3,
        IC_RetouchingMaskTypeT4,
        IC_RetouchingMaskTypeT5,
        IC_RetouchingMaskTypeB,
        IC_RetouchingMaskTypeB2,
        IC_RetouchingMaskTypeS,
        IC_RetouchingMaskTypeS2,
        IC_RetouchingMaskTypeH,
        IC_RetouchingMaskType_SkinSmoothing,
        IC_RetouchingMaskType_BodySkinSmoothing,
        IC_RetouchingMaskType_SpotCleaning,
        SHARPEN_SpotHealingBrush,
        SHARPEN_StrayHairRemoval
    }

    /// <summary>
    /// One bitmap drawn over the rendered image, placed by its position (0..1 of the free room)
    /// and scaled in proportion to the output.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct IC_BitmapOverlay
    {
        public ImageCoreBitmapHandle imageReference;
        public int imageCacheId;
        public float proportionalScale;
        public float opacity;
        public float horizontalPosition;
        public float verticalPosition;
        public IC_BitmapOverlayType type;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_BitmapOverlayType
    {
        Watermark = 0,
        Overlay = 1,
    }
}
