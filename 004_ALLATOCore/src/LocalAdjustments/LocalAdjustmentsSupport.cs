/*
 * Maps each local-adjustment property name to the lowest CoProcessingEngine that supports it, so
 * capability checks are plain dictionary lookups. LocalAdjustmentsSupportVerification reads the
 * repair-layer table for Heal and Clone layers and the merged adjustment table for layers whose
 * clone method is None. A property counts as supported when its name is a key and the current
 * engine does not compare below the stored engine in the enum's declared order. A name missing
 * from a table is unsupported for that layer type at every engine.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
    /// <summary>
    /// Every table is built once, in the static initializer, and is never changed afterwards in the
    /// code shown here, so lookups from any thread see the same contents.
    /// </summary>
    public static class LocalAdjustmentsSupport
    {
        /// <summary>
        /// Serves as the baseline requirement for most entries. Changing it raises or lowers the
        /// requirement of every entry that uses it at once, while entries that name Apex, Apex100
        /// or Apex110 keep their own thresholds.
        /// </summary>
        private const CoProcessingEngine c_defaultRequiredEngine = CoProcessingEngine.Ice;

        /// <summary>
        /// Holds the only property that Heal and Clone layers support. For "LayerOpacity" with an
        /// engine not below Ice, SupportedByRepairLayer returns true; every other name returns
        /// false for repair layers, whatever the engine.
        /// </summary>
        [NotNull]
        internal static readonly Dictionary<string, CoProcessingEngine> RepairLayerSupportedProperties = new Dictionary<string, CoProcessingEngine>
        {
            {"LayerOpacity", c_defaultRequiredEngine },
        };

        /// <summary>
        /// Keeps the UI selection and color-picker state apart from the public table, so it stays
        /// out of AdjustmentLayerSupportedProperties but is still folded into the merged table that
        /// adjustment-layer checks use. Its keys must not also appear in
        /// AdjustmentLayerSupportedProperties, because the merge below would then fail.
        /// </summary>
        [NotNull]
        internal static readonly Dictionary<string, CoProcessingEngine> AdjustmentLayerSupportedUiProperties = new Dictionary<string, CoProcessingEngine>
        {
            { "SelectedBasicColorCorrection",      c_defaultRequiredEngine },
            { "SelectedAdvancedColorCorrection",   c_defaultRequiredEngine },
            { "SelectedSkinColorCorrection",       c_defaultRequiredEngine },
            { "SelectedMaxSmoothColorCorrection",  c_defaultRequiredEngine },
            { "PickedBasicColor",                  c_defaultRequiredEngine },
            { "PickedMaxSmoothColor",              c_defaultRequiredEngine },
        };

        /// <summary>
        /// The key is the property name and the value is minimum required ICE version for property support for an adjustment layer.
        /// </summary>
        [NotNull]
        public static readonly Dictionary<string, CoProcessingEngine> AdjustmentLayerSupportedProperties = new Dictionary<string, CoProcessingEngine>
        {
            {"LayerOpacity",               c_defaultRequiredEngine },
            {"BrushStyleUUID",             c_defaultRequiredEngine },
            {"BrushStyleName",             c_defaultRequiredEngine },
            {"BrushSize",                  c_defaultRequiredEngine },
            {"BrushHardness",              c_defaultRequiredEngine },
            {"BrushOpacity",               c_defaultRequiredEngine },
            {"BrushFlow",                  c_defaultRequiredEngine },
            {"BrushAirBrush",              c_defaultRequiredEngine },
            {"BrushUsePenPressure",        c_defaultRequiredEngine },
            {"BrushAutoMask",              c_defaultRequiredEngine },
            {"EraserSize",                 c_defaultRequiredEngine },
            {"EraserHardness",             c_defaultRequiredEngine },
            {"EraserOpacity",              c_defaultRequiredEngine },
            {"EraserFlow",                 c_defaultRequiredEngine },
            {"EraserAirBrush",             c_defaultRequiredEngine },
            {"EraserUsePenPressure",       c_defaultRequiredEngine },
            {"EraserAutoMask",             c_defaultRequiredEngine },
            {"Exposure",                   c_defaultRequiredEngine },
            {"Brightness",                 c_defaultRequiredEngine },
            {"Contrast",                   c_defaultRequiredEngine },
            {"Saturation",                 c_defaultRequiredEngine },
            {"UnsharpMaskAmount",          c_defaultRequiredEngine },
            {"UnsharpMaskRadius",          c_defaultRequiredEngine },
            {"UnsharpMaskThreshold",       c_defaultRequiredEngine },
            {"UnsharpMaskHalo",            c_defaultRequiredEngine },
            {"MoireAmount",                c_defaultRequiredEngine },
            {"MoirePattern",               c_defaultRequiredEngine },
            {"BasicColorCorrection",       c_defaultRequiredEngine },
            {"AdvancedColorCorrections",   c_defaultRequiredEngine },
            {"SkinColorCorrections",       c_defaultRequiredEngine },
            {"MaxSmoothColorCorrections",  c_defaultRequiredEngine },
            {"ClarityMethod",              c_defaultRequiredEngine },
            {"Clarity",                    c_defaultRequiredEngine },
            {"ClarityStructure",           c_defaultRequiredEngine },
            {"ShadowRecovery",             CoProcessingEngine.Apex },
            {"HighlightRecovery",          CoProcessingEngine.Apex },
            {"WhiteRecovery",              CoProcessingEngine.Apex },
            {"BlackRecovery",              CoProcessingEngine.Apex },
            {"WhiteBalance",               CoProcessingEngine.Apex },
            {"NoiseReductionAmount",       CoProcessingEngine.Apex },
            {"NoiseDetailsAmount",         CoProcessingEngine.Apex },
            {"PurpleFringingAmount",       CoProcessingEngine.Apex },
            {"UUID",                       c_defaultRequiredEngine },

            // Curve
            { "GradationCurve",            CoProcessingEngine.Apex100 },
            { "GradationCurveRed",         CoProcessingEngine.Apex100 },
            { "GradationCurveGreen",       CoProcessingEngine.Apex100 },
            { "GradationCurveBlue",        CoProcessingEngine.Apex100 },
            { "GradationCurveY",           CoProcessingEngine.Apex100 },
            // Color Balance
            { "ColorBalance",              c_defaultRequiredEngine },
            { "ColorBalanceShadow",        c_defaultRequiredEngine },
            { "ColorBalanceMidtone",       c_defaultRequiredEngine },
            { "ColorBalanceHighlight",     c_defaultRequiredEngine },
            // Dehaze
            { "DehazeAmount",              c_defaultRequiredEngine },
            { "DehazeColor",               c_defaultRequiredEngine },
            { "CalculatedDehazeColor",     c_defaultRequiredEngine },

            // 3 Way Color Correction
            { "ShadowRGB",                 CoProcessingEngine.Apex110 },
            { "ShadowR",                   CoProcessingEngine.Apex110 },
            { "ShadowG",                   CoProcessingEngine.Apex110 },
            { "ShadowB",                   CoProcessingEngine.Apex110 },
            { "MidtoneRGB",                CoProcessingEngine.Apex110 },
            { "MidtoneR",                  CoProcessingEngine.Apex110 },
            { "MidtoneG",                  CoProcessingEngine.Apex110 },
            { "MidtoneB",                  CoProcessingEngine.Apex110 },
            { "HighlightRGB",              CoProcessingEngine.Apex110 },
            { "HighlightR",                CoProcessingEngine.Apex110 },
            { "HighlightG",                CoProcessingEngine.Apex110 },
            { "HighlightB",                CoProcessingEngine.Apex110 },
            { "TargetShadowRGB",           CoProcessingEngine.Apex110 },
            { "TargetShadowR",             CoProcessingEngine.Apex110 },
            { "TargetShadowG",             CoProcessingEngine.Apex110 },
            { "TargetShadowB",             CoProcessingEngine.Apex110 },
            { "TargetHighlightRGB",        CoProcessingEngine.Apex110 },
            { "TargetHighlightR",          CoProcessingEngine.Apex110 },
            { "TargetHighlightG",          CoProcessingEngine.Apex110 },
            { "TargetHighlightB",          CoProcessingEngine.Apex110 },
        };

        /// <summary>
        /// Merges the public table with the UI-only table. Enumerable.ToDictionary throws on a
        /// duplicate key, so a name placed in both source tables makes the static initializer fail,
        /// and then the whole class is unusable. C# runs static field initializers in textual
        /// order, so this field has to stay below both source dictionaries; above them it would
        /// read null and throw. Any name that lookups must find for adjustment layers, such as
        /// "PickedBasicColor", is resolved through this merged table.
        /// </summary>
        [NotNull]
        internal static readonly Dictionary<string, CoProcessingEngine> AllAdjustmentLayerSupportedProperties = AdjustmentLayerSupportedProperties
            .Concat(AdjustmentLayerSupportedUiProperties).ToDictionary(k => k.Key, v => v.Value);
    }
}
