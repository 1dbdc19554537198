/*
 * Wraps a retouching layer so its settings can be reached by string name, each name bound to a
 * typed McProperty built with one EnumMcAdjustmentPropertyName id. The name table is static and
 * shared by every instance, and a second table keyed by int with string lists is derived from it
 * once, when the type initialises. Both tables are handed to McLayerBase through the two
 * overridden properties. The parameterless constructor wraps a new McRetouchingLayer, the other
 * wraps a dictionary supplied by the caller.
 */
using System.Collections.Generic;

using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.PluginContracts.Serialization;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
    internal class McRetouchingLayerWrapper : McLayerBase
    {
        /// <summary>
        /// Keys are the names callers use, and each value is a single McProperty instance shared by
        /// all wrappers. A repeated key makes the initializer's Add throw during type
        /// initialisation, which leaves the whole class unusable.
        /// </summary>
        internal static Dictionary<string, McProperty> s_crossPlatformProperties = new Dictionary<string, McProperty>
        {
            { "Face", new McPropertyRetouchingFace((int)EnumMcAdjustmentPropertyName.RetouchingFace) },
            { "RetouchingOpacity", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.RetouchingAmount) },
            { "BlemishRemovalMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.BlemishRemovalMaskUUID) },
            { "BlemishRemovalMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.BlemishRemovalMaskCrop) },
            { "BlemishRemovalAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BlemishRemovalAmount) },
            { "DarkCirclesReductionMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.DarkCirclesReductionMaskUUID) },
            { "DarkCirclesReductionMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.DarkCirclesReductionMaskCrop) },
            { "DarkCirclesReductionAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.DarkCirclesReductionAmount) },
            { "FaceSculptingMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.FaceSculptingMaskUUID) },
            { "FaceSculptingMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.FaceSculptingMaskCrop) },
            { "FaceSculptingContouring", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.FaceSculptingContouring) },
            { "FaceSculptingHighlighting", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.FaceSculptingHighlighting) },
            { "SkinEveningMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.SkinEveningMaskUUID) },
            { "SkinEveningMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.SkinEveningMaskCrop) },
            { "SkinEveningAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.SkinEveningAmount) },
            { "SkinEveningTexture", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.SkinEveningTexture) },
            { "BodySkinEveningMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.BodySkinEveningMaskUUID) },
            { "BodySkinEveningMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.BodySkinEveningMaskCrop) },
            { "BodySkinEveningAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BodySkinEveningAmount) },
            { "BodySkinEveningTexture", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BodySkinEveningTexture) },
            { "IncludeNeckInBlemishRemoval", new McPropertyBool((int)EnumMcAdjustmentPropertyName.IncludeNeckInBlemishRemoval) },
            { "IncludeNeckInSkinEvening", new McPropertyBool((int)EnumMcAdjustmentPropertyName.IncludeNeckInSkinEvening) },
            { "StrayHairRemovalInnerAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.StrayHairRemovalInnerAmount) },
            { "StrayHairRemovalOuterAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.StrayHairRemovalOuterAmount) },
            { "TeethWhiteningMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.TeethWhiteningMaskUUID) },
            { "TeethWhiteningMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.TeethWhiteningMaskCrop) },
            { "TeethWhiteningDesaturation", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.TeethWhiteningDesaturation) },
            { "TeethWhiteningBrightness", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.TeethWhiteningBrightness) },
            { "EyeBrightLeftIrisMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.EyeBrightLeftIrisMaskUUID) },
            { "EyeBrightLeftIrisMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.EyeBrightLeftIrisMaskCrop) },
            { "EyeBrightLeftIrisAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.EyeBrightLeftIrisAmount) },
            { "EyeBrightLeftScleraMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.EyeBrightLeftScleraMaskUUID) },
            { "EyeBrightLeftScleraMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.EyeBrightLeftScleraMaskCrop) },
            { "EyeBrightLeftScleraAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.EyeBrightLeftScleraAmount) },
            { "EyeBrightRightIrisMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.EyeBrightRightIrisMaskUUID) },
            { "EyeBrightRightIrisMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.EyeBrightRightIrisMaskCrop) },
            { "EyeBrightRightIrisAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.EyeBrightRightIrisAmount) },
            { "EyeBrightRightScleraMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.EyeBrightRightScleraMaskUUID) },
            { "EyeBrightRightScleraMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.EyeBrightRightScleraMaskCrop) },
            { "EyeBrightRightScleraAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.EyeBrightRightScleraAmount) },
            { "EyeBrightBothIrisAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.EyeBrightBothIrisAmount) },
            { "EyeBrightBothScleraAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.EyeBrightBothScleraAmount) },
            { "AllSkinToneTemperature", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.AllSkinToneTemperature) },
            { "AllSkinToneTint", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.AllSkinToneTint) },
            { "AllSkinToneSaturation", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.AllSkinToneSaturation) },
            { "AllSkinToneUniformityAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.AllSkinToneUniformityAmount) },
            { "AllSkinToneLightness", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.AllSkinToneLightness) },
            { "AllSkinToneUniformityChroma", new McPropertyColorRGB((int)EnumMcAdjustmentPropertyName.AllSkinToneUniformityChroma) },
            { "AllSkinToneUniformityChromaDefault", new McPropertyColorRGB((int)EnumMcAdjustmentPropertyName.AllSkinToneUniformityChromaDefault) },
            { "FaceSkinToneTemperature", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.FaceSkinToneTemperature) },
            { "FaceSkinToneTint", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.FaceSkinToneTint) },
            { "FaceSkinToneSaturation", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.FaceSkinToneSaturation) },
            { "FaceSkinToneLightness", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.FaceSkinToneLightness) },
            { "FaceSkinToneUniformityAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.FaceSkinToneUniformityAmount) },
            { "FaceSkinToneMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.FaceSkinToneMaskUUID) },
            { "FaceSkinToneMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.FaceSkinToneMaskCrop) },
            { "BodySkinToneTemperature", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BodySkinToneTemperature) },
            { "BodySkinToneTint", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BodySkinToneTint) },
            { "BodySkinToneSaturation", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BodySkinToneSaturation) },
            { "BodySkinToneLightness", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BodySkinToneLightness) },
            { "BodySkinToneUniformityAmount", new McPropertyFloat((int)EnumMcAdjustmentPropertyName.BodySkinToneUniformityAmount) },
            { "BodySkinToneMaskUUID", new McPropertyGuid((int)EnumMcAdjustmentPropertyName.BodySkinToneMaskUUID) },
            { "BodySkinToneMaskCrop", new McPropertyDrawingRectangleF((int)EnumMcAdjustmentPropertyName.BodySkinToneMaskCrop) }
        };

        /// <summary>
        /// Static initialisers run in textual order, so s_crossPlatformProperties must stay
        /// declared above this field; the result is computed once, so entries added to that table
        /// later do not appear here.
        /// </summary>
        private static readonly Dictionary<int, List<string>> s_mcPlatformEnumToCoPropertyString = BuildPlatformEnumToCoPropertyStringDict(s_crossPlatformProperties);

        /// <summary>
        /// Both overrides return the static tables themselves rather than copies, so every instance
        /// sees the same shared entries.
        /// </summary>
        protected override Dictionary<string, McProperty> CrossPlatformProperties
        {
            get { return s_crossPlatformProperties; }
        }

        protected override Dictionary<int, List<string>> McPlatformEnumToCoPropertyString
        {
            get { return s_mcPlatformEnumToCoPropertyString; }
        }

        #region constructor

        /// <summary>
        /// Starts from a newly created McRetouchingLayer as the wrapped object.
        /// </summary>
        public McRetouchingLayerWrapper() : base(new McRetouchingLayer())
        {
        }

        /// <summary>
        /// The given dictionary is wrapped as is, and its type is not checked against
        /// McRetouchingLayer here.
        /// </summary>
        public McRetouchingLayerWrapper(IMcDictionary argWrappedAdj) : base(argWrappedAdj)
        {
        }

        #endregion
    }
}
