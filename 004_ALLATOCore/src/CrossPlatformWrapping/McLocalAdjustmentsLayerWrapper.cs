/*
 * Binds McLayerBase to a local-adjustments layer by supplying a fixed table of string keys with
 * typed native-property adapters, plus the reverse table built from it. The table is merged from a
 * general list of adjustment values, a mask list and a brush/eraser list. Static helpers let other
 * code test whether a key belongs to the table, and whether it lies outside the mask and brush
 * groups. All instances share the same static tables, so adapters are shared across layers.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CrossPlatformWrapping
{
    /// <summary>
    /// Adds no per-instance state; all behaviour comes from McLayerBase driven by the static tables
    /// below.
    /// </summary>
    internal class McLocalAdjustmentsLayerWrapper : McLayerBase
    {
        #region Constructors

        /// <summary>
        /// Creates a new native local-adjustments layer and wraps it.
        /// </summary>
        public McLocalAdjustmentsLayerWrapper()
            : base(new McLocalAdjustmentsLayer())
        {
        }

        /// <summary>
        /// Wraps an existing native dictionary, so reads and writes through this wrapper act
        /// directly on that instance.
        /// </summary>
        public McLocalAdjustmentsLayerWrapper(IMcDictionary argWrappedAdj)
            : base(argWrappedAdj)
        {
        }
        #endregion

        #region IsLaKeyAndNonMsakOrBrushRelated

        /// <summary>
        /// True only for non-blank keys that appear in the merged table, which also contains the
        /// mask and brush keys. The lookup is case-sensitive because the dictionary uses the
        /// default string comparer, so "exposure" does not match "Exposure".
        /// </summary>
        public static bool IsLaKey(string argKey)
        {
            return !string.IsNullOrWhiteSpace(argKey) && s_crossPlatformProperties.ContainsKey(argKey);
        }

        /// <summary>
        /// NOTE: This is only intendend for one obsolete usage (see TT403954). Do not use in other contexts.
        /// </summary>
        public static bool IsLaKeyAndNonMaskOrBrushRelated(string argKey)
        {
            // A key passes only if it is in the merged table and in neither the mask table nor the
            // brush table. For example, "Exposure" passes, while "BrushSize", "EraserFlow" and
            // "Mask" do not.
            return IsLaKey(argKey)
                   && !s_maskRelatedCrossPlatformPropertyStrings.ContainsKey(argKey)
                   && !s_brushRelatedCrossPlatformPropertyStrings.ContainsKey(argKey);
        }
        #endregion

        #region Cross Platform Property Building

        /// <summary>
        /// Mask keys: a point adapter bound to one native key, and a mask adapter built without an
        /// explicit key. They are kept in their own table so IsLaKeyAndNonMaskOrBrushRelated can
        /// exclude them, and they are concatenated into s_crossPlatformProperties.
        /// </summary>
        internal static Dictionary<string, McProperty> s_maskRelatedCrossPlatformPropertyStrings = new Dictionary<string, McProperty>
                                                                                                   {
                                                                                                       // Mask
                                                                                                       {"LayerSelectPoint", new McPropertyPoint((int)McPropertyEnum.LAYER_SELECT_POINT)},
                                                                                                       {"Mask", new McPropertyMask()},
                                                                                                   };

        /// <summary>
        /// Brush and eraser settings, each bound to one native enum key through a float, bool,
        /// string or GUID adapter. This table and the mask table must stay declared above
        /// s_crossPlatformProperties. Static field initializers run in text order, and the Concat
        /// calls there need both tables already assigned; otherwise Concat receives null and type
        /// initialization throws.
        /// </summary>
        internal static Dictionary<string, McProperty> s_brushRelatedCrossPlatformPropertyStrings = new Dictionary<string, McProperty>
                                                                                                   {
                                                                                                       // brush:

                                                                                                       {"BrushStyleUUID", new McPropertyGuid((int)McPropertyEnum.BRUSH_STYLE_UUID)},
                                                                                                       {"BrushStyleName", new McPropertyString((int)McPropertyEnum.BRUSH_STYLE_NAME)},
                                                                                                       {"BrushSize", new McPropertyFloat((int)McPropertyEnum.BRUSH_SIZE)},
                                                                                                       {"BrushHardness", new McPropertyFloat((int)McPropertyEnum.BRUSH_HARDNESS)},
                                                                                                       {"BrushOpacity", new McPropertyFloat((int)McPropertyEnum.BRUSH_OPACITY)},
                                                                                                       {"BrushFlow", new McPropertyFloat((int)McPropertyEnum.BRUSH_FLOW)},
                                                                                                       {"BrushAirBrush", new McPropertyBool((int)McPropertyEnum.BRUSH_AIR_BRUSH)},
                                                                                                       {"BrushUsePenPressure", new McPropertyBool((int)McPropertyEnum.BRUSH_USE_PEN)},
                                                                                                       {"BrushAutoMask", new McPropertyBool((int)McPropertyEnum.BRUSH_AUTO_MASK)},

                                                                                                       // eraser:

                                                                                                       {"EraserSize", new McPropertyFloat((int)McPropertyEnum.ERASER_SIZE)},
                                                                                                       {"EraserHardness", new McPropertyFloat((int)McPropertyEnum.ERASER_HARDNESS)},
                                                                                                       {"EraserOpacity", new McPropertyFloat((int)McPropertyEnum.ERASER_OPACITY)},
                                                                                                       {"EraserFlow", new McPropertyFloat((int)McPropertyEnum.ERASER_FLOW)},
                                                                                                       {"EraserAirBrush", new McPropertyBool((int)McPropertyEnum.ERASER_AIR_BRUSH)},
                                                                                                       {"EraserUsePenPressure", new McPropertyBool((int)McPropertyEnum.ERASER_USE_PEN)},
                                                                                                       {"EraserAutoMask", new McPropertyBool((int)McPropertyEnum.ERASER_AUTO_MASK)},
                                                                                                   };

        /// <summary>
        /// The merged table used by every instance. ToDictionary throws on a repeated string key,
        /// so each key may appear in only one of the three lists. Enum-valued keys use
        /// McPropertyEnumWithMapping, with one lambda that reads and one that writes through the
        /// layer's typed enum accessors for the given native key. Adapter objects from the mask and
        /// brush tables are the same instances here, not copies.
        /// </summary>
        internal static Dictionary<string, McProperty> s_crossPlatformProperties = new Dictionary<string, McProperty>
                                                                                       {
                                                                                           {"LayerEnabled", new McPropertyBool((int)McPropertyEnum.LAYER_ENABLED)},
                                                                                           {"LayerOpacity", new McPropertyFloat((int)McPropertyEnum.LAYER_OPACITY)},
                                                                                           {"Name", new McPropertyString((int)McPropertyEnum.LAYER_NAME)},

                                                                                           {"MatchLook", new McPropertyBool((int)McPropertyEnum.MATCH_LOOK)},
                                                                                           {"Brightness", new McPropertyFloat((int)McPropertyEnum.BRIGHTNESS)},
                                                                                           {
                                                                                               "ClarityMethod",
                                                                                               new McPropertyEnumWithMapping<ClarityMethod>(
                                                                                                                                            (int)McPropertyEnum.CLARITY_MODE, (l, p) => l.TryGetEnumClarityMethod(p),
                                                                                                                                            (l, p, v) => l.SetEnumClarityMethod(p, v))
                                                                                           },
                                                                                           {"Clarity", new McPropertyFloat((int)McPropertyEnum.CLARITY)},
                                                                                           {"ClarityStructure", new McPropertyFloat((int)McPropertyEnum.CLARITY_STRUCTURE)},
                                                                                           {"Contrast", new McPropertyFloat((int)McPropertyEnum.CONTRAST)},
                                                                                           {"Exposure", new McPropertyFloat((int)McPropertyEnum.EXPOSURE)},
                                                                                           {"HighlightRecovery", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_RECOVERY)},
                                                                                           {"MoireAmount", new McPropertyFloat((int)McPropertyEnum.MOIRE_AMOUNT)},
                                                                                           {"MoirePattern", new McPropertyInt((int)McPropertyEnum.MOIRE_PATTERN)},
                                                                                           {"NoiseDetailsAmount", new McPropertyInt((int)McPropertyEnum.NOISE_DETAILED_AMOUNT)},
                                                                                           {"NoiseReductionAmount", new McPropertyFloat((int)McPropertyEnum.NOISE_REDUCTION_AMOUNT)},
                                                                                           {"Saturation", new McPropertyFloat((int)McPropertyEnum.SATURATION)},
                                                                                           {"ShadowRecovery", new McPropertyFloat((int)McPropertyEnum.SHADOW_RECOVERY)},
                                                                                           {"WhiteRecovery", new McPropertyFloat((int)McPropertyEnum.WHITE_RECOVERY)},
                                                                                           {"BlackRecovery", new McPropertyFloat((int)McPropertyEnum.BLACK_RECOVERY)},
                                                                                           {"BasicColorCorrection", new McPropertyColorCorrectionList((int)McPropertyEnum.PLAIN_COLOR_CORRECTION)},
                                                                                           {"SkinColorCorrections", new McPropertyColorCorrectionList((int)McPropertyEnum.SKIN_COLOR_CORRECTION)},
                                                                                           {"AdvancedColorCorrections", new McPropertyColorCorrectionList((int)McPropertyEnum.COLOR_CORRECTION)},
                                                                                           {"MaxSmoothColorCorrections", new McPropertyColorCorrectionList((int)McPropertyEnum.FUSION_COLOR_CORRECTION_SET_BASE)},
                                                                                           {"UnsharpMaskAmount", new McPropertyFloat((int)McPropertyEnum.USM_AMOUNT)},
                                                                                           {"UnsharpMaskRadius", new McPropertyFloat((int)McPropertyEnum.USM_RADIUS)},
                                                                                           {"UnsharpMaskThreshold", new McPropertyFloat((int)McPropertyEnum.USM_THRESHOLD)},
                                                                                           {"UnsharpMaskHalo", new McPropertyFloat((int)McPropertyEnum.USM_HALO)},
                                                                                           {
                                                                                               "UnsharpMaskMethod",
                                                                                               new McPropertyEnumWithMapping<UsmMethod>(
                                                                                                                                        (int)McPropertyEnum.SHARPENING_METHOD, (l, p) => l.TryGetEnumUsmMethod(p),
                                                                                                                                        (l, p, v) => l.SetEnumUsmMethod(p, v))
                                                                                           },
                                                                                           {"WhiteBalance", new McPropertyColorRGB((int)McPropertyEnum.WHITE_BALANCE)},
                                                                                           {"PurpleFringingAmount", new McPropertyFloat((int)McPropertyEnum.PURPLE_FRINGING_AMOUNT)},
                                                                                           {"UUID", new McPropertyGuid((int)McPropertyEnum.LAYER_UUID)},
                                                                                           {"GradationCurve", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE)},
                                                                                           {"GradationCurveRed", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_RED)},
                                                                                           {"GradationCurveGreen", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_GREEN)},
                                                                                           {"GradationCurveBlue", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_BLUE)},
                                                                                           {"GradationCurveY", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_Y)},
                                                                                           {"ColorBalance", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE)},
                                                                                           {"ColorBalanceShadow", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE_SHADOWS)},
                                                                                           {"ColorBalanceMidtone", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE_MIDTONES)},
                                                                                           {"ColorBalanceHighlight", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE_HIGHLIGHTS)},
                                                                                           {"DehazeAmount", new McPropertyFloat((int)McPropertyEnum.DEHAZE_AMOUNT)},
                                                                                           {"DehazeColor", new McPropertyColorRGB((int)McPropertyEnum.DEHAZE_COLOR)},
                                                                                           {"CalculatedDehazeColor", new McPropertyColorRGB((int)McPropertyEnum.CALCULATED_DEHAZE_COLOR)},
                                                                                           {"HighlightRGB", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_RGB)},
                                                                                           {"HighlightR", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_R)},
                                                                                           {"HighlightG", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_G)},
                                                                                           {"HighlightB", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_B)},
                                                                                           {"MidtoneRGB", new McPropertyFloat((int)McPropertyEnum.MIDTONE_RGB)},
                                                                                           {"MidtoneR", new McPropertyFloat((int)McPropertyEnum.MIDTONE_R)},
                                                                                           {"MidtoneG", new McPropertyFloat((int)McPropertyEnum.MIDTONE_G)},
                                                                                           {"MidtoneB", new McPropertyFloat((int)McPropertyEnum.MIDTONE_B)},
                                                                                           {"ShadowRGB", new McPropertyFloat((int)McPropertyEnum.SHADOW_RGB)},
                                                                                           {"ShadowR", new McPropertyFloat((int)McPropertyEnum.SHADOW_R)},
                                                                                           {"ShadowG", new McPropertyFloat((int)McPropertyEnum.SHADOW_G)},
                                                                                           {"ShadowB", new McPropertyFloat((int)McPropertyEnum.SHADOW_B)},
                                                                                           {"TargetHighlightRGB", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_RGB)},
                                                                                           {"TargetHighlightR", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_R)},
                                                                                           {"TargetHighlightG", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_G)},
                                                                                           {"TargetHighlightB", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_B)},
                                                                                           {"TargetShadowRGB", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_RGB)},
                                                                                           {"TargetShadowR", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_R)},
                                                                                           {"TargetShadowG", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_G)},
                                                                                           {"TargetShadowB", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_B)},

                                                                                           {"WhiteBalanceTemperature", new McPropertyFloat((int)McPropertyEnum.WB_TEMPERATURE)},
                                                                                           {"WhiteBalanceTint", new McPropertyFloat((int)McPropertyEnum.WB_TINT)},
                                                                                       }
                                                                                       .Concat(s_maskRelatedCrossPlatformPropertyStrings)
                                                                                       .Concat(s_brushRelatedCrossPlatformPropertyStrings)
                                                                                       .ToDictionary(x => x.Key, x => x.Value);

        /// <summary>
        /// Built from the merged table, which is already assigned because it is declared earlier.
        /// If this field were moved above s_crossPlatformProperties, the builder would receive null
        /// and fail during type initialization.
        /// </summary>
        private static readonly Dictionary<int, List<string>> s_mcPlatformEnumToCoPropertyString = BuildPlatformEnumToCoPropertyStringDict(s_crossPlatformProperties);
        #endregion

        /// <summary>
        /// Returns the shared static table, so every wrapper instance uses the same adapters.
        /// </summary>
        [NotNull] protected override Dictionary<string, McProperty> CrossPlatformProperties => s_crossPlatformProperties;

        /// <summary>
        /// Returns the shared reverse map, built once when the type is initialized.
        /// </summary>
        [NotNull] protected override Dictionary<int, List<string>> McPlatformEnumToCoPropertyString => s_mcPlatformEnumToCoPropertyString;
    }
}
