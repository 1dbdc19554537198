/*
 * Maps variant property names to McProperty descriptors, each bound to an integer key of the
 * wrapped dictionary taken from McPropertyEnum or McVariantPropertyEnum. Most entries choose the
 * descriptor by value type. Enum-valued entries use McPropertyEnumWithMapping: the getter casts a
 * stored int to the nullable enum, or gives null when TryGetInt finds nothing, and the setter
 * stores the enum as an int. UsmMethod and ClarityMethod use their own typed accessors instead.
 * ChromaticAberrationCustom and ChromaticAberrationLens each bind two keys, blue first, then red.
 */
using System.Collections.Generic;
using ALLATO.Common;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CrossPlatformWrapping
{
    /// <summary>
    /// Presents a variant layer (a variant's own settings, or a style's) as a property set. Every
    /// settable variant property of a type the model dictionary holds is kept in the McVariantLayer;
    /// the adjustments a local adjustment layer has too keep that layer's ids, so they can move
    /// between the two. Other keys (collections, dates, film curve, ...) go to the base class's
    /// local dictionary.
    /// </summary>
    public class McVariantLayerWrapper : McLayerBase
    {
        /// <summary>
        /// Wraps a newly created McVariantLayer instead of an existing dictionary.
        /// </summary>
        public McVariantLayerWrapper()
            : base(new McVariantLayer())
        {
        }

        /// <summary>
        /// Any IMcDictionary is accepted without a type check, and the same key table is used
        /// whatever its concrete type.
        /// </summary>
        public McVariantLayerWrapper(IMcDictionary argLayer)
            : base(argLayer)
        {
        }

        /// <summary>
        /// The wrapped layer; a wrapper made with another dictionary than a variant layer gives null.
        /// </summary>
        public McVariantLayer GetMcLayer()
        {
            // The as-cast yields null instead of throwing, so a caller holding a wrapper built on
            // another dictionary type must test the result.
            return McLayer as McVariantLayer;
        }

        /// <summary>
        /// Lens data of older versions would be brought to the lens id here. This model keeps the
        /// lens id as it was set, so there is nothing to upgrade.
        /// </summary>
        public static void UpdgradeLensesIfNeeded(IMcDictionary argLayer)
        {
        }

        /// <summary>
        /// Keys of the variant layer, by the variant's property names.
        /// </summary>
        internal static readonly Dictionary<string, McProperty> s_crossPlatformProperties = new Dictionary<string, McProperty>
        {
            {"LastAutoCropPadding", new McPropertyEnumWithMapping<LastAutoCropPadding>((int)McVariantPropertyEnum.LastAutoCropPadding, (l, p) => l.TryGetInt(p, out int v) ? (LastAutoCropPadding?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"ColorProfile", new McPropertyICCSideCar()},
            {"TechnicalProcessingMethod", new McPropertyEnumWithMapping<TechnicalProcessingMethod>((int)McVariantPropertyEnum.TechnicalProcessingMethod, (l, p) => l.TryGetInt(p, out int v) ? (TechnicalProcessingMethod?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"BwYellow", new McPropertyFloat((int)McVariantPropertyEnum.BwYellow)},
            {"BwGreen", new McPropertyFloat((int)McVariantPropertyEnum.BwGreen)},
            {"BwBlue", new McPropertyFloat((int)McVariantPropertyEnum.BwBlue)},
            {"BwCyan", new McPropertyFloat((int)McVariantPropertyEnum.BwCyan)},
            {"BwMagenta", new McPropertyFloat((int)McVariantPropertyEnum.BwMagenta)},
            {"BwRed", new McPropertyFloat((int)McVariantPropertyEnum.BwRed)},
            {"BwLightHue", new McPropertyFloat((int)McVariantPropertyEnum.BwLightHue)},
            {"BwLightSaturation", new McPropertyFloat((int)McVariantPropertyEnum.BwLightSaturation)},
            {"BwDarkHue", new McPropertyFloat((int)McVariantPropertyEnum.BwDarkHue)},
            {"BwDarkSaturation", new McPropertyFloat((int)McVariantPropertyEnum.BwDarkSaturation)},
            {"BwEnabled", new McPropertyBool((int)McVariantPropertyEnum.BwEnabled)},
            {"Exposure", new McPropertyFloat((int)McPropertyEnum.EXPOSURE)},
            {"Contrast", new McPropertyFloat((int)McPropertyEnum.CONTRAST)},
            {"Brightness", new McPropertyFloat((int)McPropertyEnum.BRIGHTNESS)},
            {"Saturation", new McPropertyFloat((int)McPropertyEnum.SATURATION)},
            {"ShadowRecovery", new McPropertyFloat((int)McPropertyEnum.SHADOW_RECOVERY)},
            {"HighlightRecovery", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_RECOVERY)},
            {"WhiteRecovery", new McPropertyFloat((int)McPropertyEnum.WHITE_RECOVERY)},
            {"BlackRecovery", new McPropertyFloat((int)McPropertyEnum.BLACK_RECOVERY)},
            {"WhiteBalance", new McPropertyColorRGB((int)McPropertyEnum.WHITE_BALANCE)},
            {"WhiteBalanceTemperature", new McPropertyFloat((int)McPropertyEnum.WB_TEMPERATURE)},
            {"WhiteBalanceTint", new McPropertyFloat((int)McPropertyEnum.WB_TINT)},
            {"ColorBalance", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE)},
            {"ColorBalanceShadow", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE_SHADOWS)},
            {"ColorBalanceMidtone", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE_MIDTONES)},
            {"ColorBalanceHighlight", new McPropertyColorRGB((int)McPropertyEnum.COLOR_BALANCE_HIGHLIGHTS)},
            {"DehazeAmount", new McPropertyFloat((int)McPropertyEnum.DEHAZE_AMOUNT)},
            {"DehazeColor", new McPropertyColorRGB((int)McPropertyEnum.DEHAZE_COLOR)},
            {"CalculatedDehazeColor", new McPropertyColorRGB((int)McPropertyEnum.CALCULATED_DEHAZE_COLOR)},
            {"DehazeLevelLow", new McPropertyColorRGB((int)McVariantPropertyEnum.DehazeLevelLow)},
            {"DehazeLevelHigh", new McPropertyColorRGB((int)McVariantPropertyEnum.DehazeLevelHigh)},
            {"MidtoneR", new McPropertyFloat((int)McPropertyEnum.MIDTONE_R)},
            {"MidtoneG", new McPropertyFloat((int)McPropertyEnum.MIDTONE_G)},
            {"MidtoneB", new McPropertyFloat((int)McPropertyEnum.MIDTONE_B)},
            {"MidtoneRGB", new McPropertyFloat((int)McPropertyEnum.MIDTONE_RGB)},
            {"ShadowR", new McPropertyFloat((int)McPropertyEnum.SHADOW_R)},
            {"ShadowG", new McPropertyFloat((int)McPropertyEnum.SHADOW_G)},
            {"ShadowB", new McPropertyFloat((int)McPropertyEnum.SHADOW_B)},
            {"ShadowRGB", new McPropertyFloat((int)McPropertyEnum.SHADOW_RGB)},
            {"HighlightR", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_R)},
            {"HighlightG", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_G)},
            {"HighlightB", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_B)},
            {"HighlightRGB", new McPropertyFloat((int)McPropertyEnum.HIGHLIGHT_RGB)},
            {"TargetShadowR", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_R)},
            {"TargetShadowG", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_G)},
            {"TargetShadowB", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_B)},
            {"TargetShadowRGB", new McPropertyFloat((int)McPropertyEnum.TARGET_SHADOW_RGB)},
            {"TargetHighlightR", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_R)},
            {"TargetHighlightG", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_G)},
            {"TargetHighlightB", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_B)},
            {"TargetHighlightRGB", new McPropertyFloat((int)McPropertyEnum.TARGET_HIGHLIGHT_RGB)},
            {"GradationCurveRed", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_RED)},
            {"GradationCurveGreen", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_GREEN)},
            {"GradationCurveBlue", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_BLUE)},
            {"GradationCurveY", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE_Y)},
            {"GradationCurve", new McPropertyPointList((int)McPropertyEnum.BEZIER_CURVE)},
            {"UnsharpMaskAmount", new McPropertyFloat((int)McPropertyEnum.USM_AMOUNT)},
            {"UnsharpMaskRadius", new McPropertyFloat((int)McPropertyEnum.USM_RADIUS)},
            {"UnsharpMaskThreshold", new McPropertyFloat((int)McPropertyEnum.USM_THRESHOLD)},
            {"UnsharpMaskHalo", new McPropertyFloat((int)McPropertyEnum.USM_HALO)},
            {"UnsharpMaskMethod", new McPropertyEnumWithMapping<UsmMethod>((int)McPropertyEnum.SHARPENING_METHOD, (l, p) => l.TryGetEnumUsmMethod(p), (l, p, v) => l.SetEnumUsmMethod(p, v))},
            {"ColorNoiseReductionAmount", new McPropertyFloat((int)McVariantPropertyEnum.ColorNoiseReductionAmount)},
            {"NoiseReductionAmount", new McPropertyFloat((int)McPropertyEnum.NOISE_REDUCTION_AMOUNT)},
            {"CleanNoiseAmount", new McPropertyFloat((int)McVariantPropertyEnum.CleanNoiseAmount)},
            {"SurfaceSmoothnessAmount", new McPropertyInt((int)McVariantPropertyEnum.SurfaceSmoothnessAmount)},
            {"NoiseDetailsAmount", new McPropertyInt((int)McPropertyEnum.NOISE_DETAILED_AMOUNT)},
            {"DenoiseMethod", new McPropertyEnumWithMapping<DenoiseMethod>((int)McVariantPropertyEnum.DenoiseMethod, (l, p) => l.TryGetInt(p, out int v) ? (DenoiseMethod?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"AIDenoiseAmount", new McPropertyFloat((int)McVariantPropertyEnum.AIDenoiseAmount)},
            {"ConnectorsAction", new McPropertyString((int)McVariantPropertyEnum.ConnectorsAction)},
            {"FilmGrainAmount", new McPropertyFloat((int)McVariantPropertyEnum.FilmGrainAmount)},
            {"FilmGrainDensity", new McPropertyFloat((int)McVariantPropertyEnum.FilmGrainDensity)},
            {"FilmGrainGranularity", new McPropertyFloat((int)McVariantPropertyEnum.FilmGrainGranularity)},
            {"FilmGrainType", new McPropertyEnumWithMapping<FilmGrainType>((int)McVariantPropertyEnum.FilmGrainType, (l, p) => l.TryGetInt(p, out int v) ? (FilmGrainType?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"Rotation", new McPropertyFloat((int)McVariantPropertyEnum.Rotation)},
            {"RotationAdjustmentWithFlip", new McPropertyFloat((int)McVariantPropertyEnum.RotationAdjustmentWithFlip)},
            {"Flip", new McPropertyEnumWithMapping<CanvasFlip>((int)McVariantPropertyEnum.Flip, (l, p) => l.TryGetInt(p, out int v) ? (CanvasFlip?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"Clarity", new McPropertyFloat((int)McPropertyEnum.CLARITY)},
            {"ClarityStructure", new McPropertyFloat((int)McPropertyEnum.CLARITY_STRUCTURE)},
            {"ClarityMethod", new McPropertyEnumWithMapping<ClarityMethod>((int)McPropertyEnum.CLARITY_MODE, (l, p) => l.TryGetEnumClarityMethod(p), (l, p, v) => l.SetEnumClarityMethod(p, v))},
            {"MoireAmount", new McPropertyFloat((int)McPropertyEnum.MOIRE_AMOUNT)},
            {"MoirePattern", new McPropertyInt((int)McPropertyEnum.MOIRE_PATTERN)},
            {"AdvancedColorCorrections", new McPropertyColorCorrectionList((int)McPropertyEnum.COLOR_CORRECTION)},
            {"MaxSmoothColorCorrections", new McPropertyColorCorrectionList((int)McPropertyEnum.FUSION_COLOR_CORRECTION_SET_BASE)},
            {"SkinColorCorrections", new McPropertyColorCorrectionList((int)McPropertyEnum.SKIN_COLOR_CORRECTION)},
            {"BasicColorCorrection", new McPropertyColorCorrectionList((int)McPropertyEnum.PLAIN_COLOR_CORRECTION)},
            {"SelectedSkinColorCorrection", new McPropertyInt((int)McVariantPropertyEnum.SelectedSkinColorCorrection)},
            {"SelectedAdvancedColorCorrection", new McPropertyInt((int)McVariantPropertyEnum.SelectedAdvancedColorCorrection)},
            {"SelectedMaxSmoothColorCorrection", new McPropertyInt((int)McVariantPropertyEnum.SelectedMaxSmoothColorCorrection)},
            {"SelectedBasicColorCorrection", new McPropertyInt((int)McVariantPropertyEnum.SelectedBasicColorCorrection)},
            {"ColorTagId", new McPropertyInt((int)McVariantPropertyEnum.ColorTagId)},
            {VariantPropertyStrings.IptcContentCategoryProperty, new McPropertyString((int)McVariantPropertyEnum.IptcContentCategory)},
            {"IptcGettyOriginalFileName", new McPropertyString((int)McVariantPropertyEnum.IptcGettyOriginalFileName)},
            {"IptcGettyParentMEID", new McPropertyString((int)McVariantPropertyEnum.IptcGettyParentMEID)},
            {"RotationAdjustment", new McPropertyFloat((int)McVariantPropertyEnum.RotationAdjustment)},
            {"CropRawUnconstrained", new McPropertyCropRectangle((int)McVariantPropertyEnum.CropRawUnconstrained)},
            {"CropAspectRatioName", new McPropertyString((int)McVariantPropertyEnum.CropAspectRatioName)},
            {VariantPropertyStrings.IptcContactCreatorProperty, new McPropertyString((int)McVariantPropertyEnum.IptcCreator)},
            {VariantPropertyStrings.IptcContactCreatorTitleProperty, new McPropertyString((int)McVariantPropertyEnum.IptcCreatorTitle)},
            {"IptcContactAddress", new McPropertyString((int)McVariantPropertyEnum.IptcContactAddress)},
            {"IptcContactCity", new McPropertyString((int)McVariantPropertyEnum.IptcContactCity)},
            {"IptcContactState", new McPropertyString((int)McVariantPropertyEnum.IptcContactState)},
            {VariantPropertyStrings.IptcContactPostCodeProperty, new McPropertyString((int)McVariantPropertyEnum.IptcContactPostcode)},
            {"IptcContactCountry", new McPropertyString((int)McVariantPropertyEnum.IptcContactCountry)},
            {VariantPropertyStrings.IptcContactPhonesProperty, new McPropertyString((int)McVariantPropertyEnum.IptcPhones)},
            {VariantPropertyStrings.IptcContactEmailProperty, new McPropertyString((int)McVariantPropertyEnum.IptcEmails)},
            {VariantPropertyStrings.IptcContactWebSiteProperty, new McPropertyString((int)McVariantPropertyEnum.IptcWebSites)},
            {VariantPropertyStrings.IptcContentHeadlineProperty, new McPropertyString((int)McVariantPropertyEnum.IptcHeadline)},
            {VariantPropertyStrings.IptcContentDescriptionProperty, new McPropertyString((int)McVariantPropertyEnum.IptcDescription)},
            {VariantPropertyStrings.IptcContentDescriptionWriterProperty, new McPropertyString((int)McVariantPropertyEnum.IptcDescriptionWriter)},
            {"IptcImageDateCreated", new McPropertyString((int)McVariantPropertyEnum.IptcImageDateCreated)},
            {VariantPropertyStrings.IptcImageIntelGenreProperty, new McPropertyString((int)McVariantPropertyEnum.IptcImageIntellectualGenre)},
            {"IptcImageLocation", new McPropertyString((int)McVariantPropertyEnum.IptcImageLocation)},
            {VariantPropertyStrings.IptcImageCityProperty, new McPropertyString((int)McVariantPropertyEnum.IptcImageCity)},
            {VariantPropertyStrings.IptcImageStateProperty, new McPropertyString((int)McVariantPropertyEnum.IptcImageState)},
            {"IptcImageCountry", new McPropertyString((int)McVariantPropertyEnum.IptcImageCountry)},
            {"IptcImageCountryCode", new McPropertyString((int)McVariantPropertyEnum.IptcImageCountryCode)},
            {"IptcStatusTitle", new McPropertyString((int)McVariantPropertyEnum.IptcStatusTitle)},
            {"IptcStatusJobID", new McPropertyString((int)McVariantPropertyEnum.IptcStatusJobID)},
            {"IptcStatusInstructions", new McPropertyString((int)McVariantPropertyEnum.IptcStatusInstructions)},
            {"IptcStatusProvider", new McPropertyString((int)McVariantPropertyEnum.IptcStatusProvider)},
            {"IptcStatusSource", new McPropertyString((int)McVariantPropertyEnum.IptcStatusSource)},
            {VariantPropertyStrings.IptcStatusCopyRightNoticeProperty, new McPropertyString((int)McVariantPropertyEnum.IptcCopyrightNotice)},
            {VariantPropertyStrings.IptcStatusUsageTermsProperty, new McPropertyString((int)McVariantPropertyEnum.IptcUsageTerms)},
            {"Keywords", new McPropertyStringListToString((int)McVariantPropertyEnum.Keywords)},
            {VariantPropertyStrings.IptcContentSubjectCodeProperty, new McPropertyStringListToString((int)McVariantPropertyEnum.IptcSubjectCode)},
            {VariantPropertyStrings.IptcImageSceneProperty, new McPropertyStringListToString((int)McVariantPropertyEnum.IptcImageScene)},
            {VariantPropertyStrings.IptcContentSupplementalCategoriesProperty, new McPropertyStringListToString((int)McVariantPropertyEnum.IptcContentSupplementalCategories)},
            {"IptcGettyPersonality", new McPropertyStringListToString((int)McVariantPropertyEnum.IptcGettyPersonality)},
            {"Aperture", new McPropertyFloat((int)McVariantPropertyEnum.Aperture)},
            {"FocalLength", new McPropertyFloat((int)McVariantPropertyEnum.FocalLength)},
            {"Shift", new McPropertyFloat((int)McVariantPropertyEnum.Shift)},
            {"ShiftDirection", new McPropertyFloat((int)McVariantPropertyEnum.ShiftDirection)},
            {"Tilt", new McPropertyFloat((int)McVariantPropertyEnum.Tilt)},
            {"TiltDirection", new McPropertyFloat((int)McVariantPropertyEnum.TiltDirection)},
            {"LensShiftXY", new McPropertyImmutablePoint((int)McVariantPropertyEnum.LensShiftXY)},
            {"AllowDistortedCorners", new McPropertyEnumWithMapping<CanvasClip>((int)McVariantPropertyEnum.AllowDistortedCorners, (l, p) => l.TryGetInt(p, out int v) ? (CanvasClip?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"AllowCropOutsideOfImage", new McPropertyBool((int)McVariantPropertyEnum.AllowCropOutsideOfImage)},
            {"LensGeometricAberrationCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensGeometricAberrationCurve)},
            {"LensGeometricAberrationAmount", new McPropertyFloat((int)McVariantPropertyEnum.LensGeometricAberrationAmount)},
            {"LensGeometricAberrationType", new McPropertyEnumWithMapping<SetCropType>((int)McVariantPropertyEnum.LensGeometricAberrationType, (l, p) => l.TryGetInt(p, out int v) ? (SetCropType?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"LensGeometricAberrationScale", new McPropertyFloat((int)McVariantPropertyEnum.LensGeometricAberrationScale)},
            {"LensColorCastValid", new McPropertyBool((int)McVariantPropertyEnum.LensColorCastValid)},
            {"LensColorCast", new McPropertyBool((int)McVariantPropertyEnum.LensColorCast)},
            {"LensVignettingAmount", new McPropertyFloat((int)McVariantPropertyEnum.LensVignettingAmount)},
            {"LensVignettingEnabled", new McPropertyBool((int)McVariantPropertyEnum.LensVignettingEnabled)},
            {"LensVignettingCenter", new McPropertyEnumWithMapping<VignettingCenter>((int)McVariantPropertyEnum.LensVignettingCenter, (l, p) => l.TryGetInt(p, out int v) ? (VignettingCenter?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"LensVignettingShape", new McPropertyEnumWithMapping<VignettingShape>((int)McVariantPropertyEnum.LensVignettingShape, (l, p) => l.TryGetInt(p, out int v) ? (VignettingShape?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"KeystoneAmount", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneAmount)},
            {"KeystoneAspect", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneAspect)},
            {"KeystoneFocalLength", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneFocalLength)},
            {"KeystoneTiltX", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneTiltX)},
            {"KeystoneTiltY", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneTiltY)},
            {"KeystoneH", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneH)},
            {"KeystoneV", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneV)},
            {"KeystoneSkew", new McPropertyFloat((int)McVariantPropertyEnum.KeystoneSkew)},
            {"KeystoneRawPoints", new McPropertyPointList((int)McVariantPropertyEnum.KeystoneRawPoints)},
            {"Rating", new McPropertyInt((int)McVariantPropertyEnum.Rating)},
            {"ChromaticAberrationValid", new McPropertyBool((int)McVariantPropertyEnum.ChromaticAberrationValid)},
            {"ChromaticAberrationEnabled", new McPropertyBool((int)McVariantPropertyEnum.ChromaticAberrationEnabled)},
            {"LensDiffractionCorrectionEnabled", new McPropertyBool((int)McVariantPropertyEnum.LensDiffractionCorrectionEnabled)},
            {"ChromaticAberrationCustom", new McPropertyChormaAber((int)McVariantPropertyEnum.ChromaticAberrationCustomBlue, (int)McVariantPropertyEnum.ChromaticAberrationCustomRed)},
            {"ChromaticAberrationLens", new McPropertyChormaAber((int)McVariantPropertyEnum.ChromaticAberrationLensBlue, (int)McVariantPropertyEnum.ChromaticAberrationLensRed)},
            {"ChromaticAberrationOrigin", new McPropertyEnumWithMapping<ChromaticAberrationOrigin>((int)McVariantPropertyEnum.ChromaticAberrationOrigin, (l, p) => l.TryGetInt(p, out int v) ? (ChromaticAberrationOrigin?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"ChromaticAberrationCustomName", new McPropertyString((int)McVariantPropertyEnum.ChromaticAberrationCustomName)},
            {"PurpleFringingAmount", new McPropertyFloat((int)McPropertyEnum.PURPLE_FRINGING_AMOUNT)},
            {"PurpleFringingValid", new McPropertyBool((int)McVariantPropertyEnum.PurpleFringingValid)},
            {"LensLightFallOffValid", new McPropertyBool((int)McVariantPropertyEnum.LensLightFallOffValid)},
            {"LensLightFallOffCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensLightFallOffCurve)},
            {"LensLightFallOffAmount", new McPropertyFloat((int)McVariantPropertyEnum.LensLightFallOffAmount)},
            {"LensLccLightFalloff", new McPropertyBool((int)McVariantPropertyEnum.LensLccLightFalloff)},
            {"LensLccLightFalloffAmount", new McPropertyFloat((int)McVariantPropertyEnum.LensLccLightFalloffAmount)},
            {"LensLccDustRemovalEnabled", new McPropertyBool((int)McVariantPropertyEnum.LensLccDustRemovalEnabled)},
            {"LensLccLightFalloffValid", new McPropertyBool((int)McVariantPropertyEnum.LensLccLightFalloffValid)},
            {"LensLccDustRemovalValid", new McPropertyBool((int)McVariantPropertyEnum.LensLccDustRemovalValid)},
            {"LensRadialBlurValid", new McPropertyBool((int)McVariantPropertyEnum.LensRadialBlurValid)},
            {"LensRadialBlurAmount", new McPropertyFloat((int)McVariantPropertyEnum.LensRadialBlurAmount)},
            {"LensRadialBlurRadialCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensRadialBlurRadialCurve)},
            {"LensRadialBlurTransverseCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensRadialBlurTransverseCurve)},
            {"LensChromaFringingBlueShiftCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensChromaFringingBlueShiftCurve)},
            {"LensChromaFringingBlueRaCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensChromaFringingBlueRaCurve)},
            {"LensChromaFringingBlueStrengthCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensChromaFringingBlueStrengthCurve)},
            {"LensChromaFringingRedShiftCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensChromaFringingRedShiftCurve)},
            {"LensChromaFringingRedRaCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensChromaFringingRedRaCurve)},
            {"LensChromaFringingRedStrengthCurve", new McPropertyPointList((int)McVariantPropertyEnum.LensChromaFringingRedStrengthCurve)},
            {"LensOpticCenterEnabled", new McPropertyBool((int)McVariantPropertyEnum.LensOpticCenterEnabled)},
            {"LensOpticCenter", new McPropertyImmutablePoint((int)McVariantPropertyEnum.LensOpticCenter)},
            {"SpotRemovalList", new McPropertySpots((int)McVariantPropertyEnum.SpotRemovalList)},
            {"SelectedSpot", new McPropertyInt((int)McVariantPropertyEnum.SelectedSpot)},
            {"CorrespondingPoints", new McPropertyCorrespondingPoints((int)McVariantPropertyEnum.CorrespondingPoints)},
            {"CorrespondingPointsLastUsedId", new McPropertyInt((int)McVariantPropertyEnum.CorrespondingPointsLastUsedId)},
            {"CorrespondingPointsLastSelectedPoint", new McPropertyInt((int)McVariantPropertyEnum.CorrespondingPointsLastSelectedPoint)},
            {"RetouchingOpacity", new McPropertyFloat((int)McVariantPropertyEnum.RetouchingOpacity)},
            {"BlemishRemovalAmount", new McPropertyFloat((int)McVariantPropertyEnum.BlemishRemovalAmount)},
            {"DarkCirclesReductionAmount", new McPropertyFloat((int)McVariantPropertyEnum.DarkCirclesReductionAmount)},
            {"FaceSculptingContouring", new McPropertyFloat((int)McVariantPropertyEnum.FaceSculptingContouring)},
            {"SkinEveningAmount", new McPropertyFloat((int)McVariantPropertyEnum.SkinEveningAmount)},
            {"SkinEveningTexture", new McPropertyFloat((int)McVariantPropertyEnum.SkinEveningTexture)},
            {"BodySkinEveningAmount", new McPropertyFloat((int)McVariantPropertyEnum.BodySkinEveningAmount)},
            {"BodySkinEveningTexture", new McPropertyFloat((int)McVariantPropertyEnum.BodySkinEveningTexture)},
            {"StrayHairRemovalInnerAmount", new McPropertyFloat((int)McVariantPropertyEnum.StrayHairRemovalInnerAmount)},
            {"StrayHairRemovalOuterAmount", new McPropertyFloat((int)McVariantPropertyEnum.StrayHairRemovalOuterAmount)},
            {"TeethWhiteningDesaturation", new McPropertyFloat((int)McVariantPropertyEnum.TeethWhiteningDesaturation)},
            {"TeethWhiteningBrightness", new McPropertyFloat((int)McVariantPropertyEnum.TeethWhiteningBrightness)},
            {"IncludeNeckInBlemishRemoval", new McPropertyBool((int)McVariantPropertyEnum.IncludeNeckInBlemishRemoval)},
            {"IncludeNeckInSkinEvening", new McPropertyBool((int)McVariantPropertyEnum.IncludeNeckInSkinEvening)},
            {"EyeBrightLeftIrisAmount", new McPropertyFloat((int)McVariantPropertyEnum.EyeBrightLeftIrisAmount)},
            {"EyeBrightLeftScleraAmount", new McPropertyFloat((int)McVariantPropertyEnum.EyeBrightLeftScleraAmount)},
            {"EyeBrightRightIrisAmount", new McPropertyFloat((int)McVariantPropertyEnum.EyeBrightRightIrisAmount)},
            {"EyeBrightRightScleraAmount", new McPropertyFloat((int)McVariantPropertyEnum.EyeBrightRightScleraAmount)},
            {"EyeBrightBothIrisAmount", new McPropertyFloat((int)McVariantPropertyEnum.EyeBrightBothIrisAmount)},
            {"EyeBrightBothScleraAmount", new McPropertyFloat((int)McVariantPropertyEnum.EyeBrightBothScleraAmount)},
            {"AllSkinToneTemperature", new McPropertyFloat((int)McVariantPropertyEnum.AllSkinToneTemperature)},
            {"AllSkinToneTint", new McPropertyFloat((int)McVariantPropertyEnum.AllSkinToneTint)},
            {"AllSkinToneSaturation", new McPropertyFloat((int)McVariantPropertyEnum.AllSkinToneSaturation)},
            {"AllSkinToneLightness", new McPropertyFloat((int)McVariantPropertyEnum.AllSkinToneLightness)},
            {"FaceSkinToneTemperature", new McPropertyFloat((int)McVariantPropertyEnum.FaceSkinToneTemperature)},
            {"FaceSkinToneTint", new McPropertyFloat((int)McVariantPropertyEnum.FaceSkinToneTint)},
            {"FaceSkinToneSaturation", new McPropertyFloat((int)McVariantPropertyEnum.FaceSkinToneSaturation)},
            {"FaceSkinToneLightness", new McPropertyFloat((int)McVariantPropertyEnum.FaceSkinToneLightness)},
            {"BodySkinToneTemperature", new McPropertyFloat((int)McVariantPropertyEnum.BodySkinToneTemperature)},
            {"BodySkinToneTint", new McPropertyFloat((int)McVariantPropertyEnum.BodySkinToneTint)},
            {"BodySkinToneSaturation", new McPropertyFloat((int)McVariantPropertyEnum.BodySkinToneSaturation)},
            {"BodySkinToneLightness", new McPropertyFloat((int)McVariantPropertyEnum.BodySkinToneLightness)},
            {"AllSkinToneUniformityAmount", new McPropertyFloat((int)McVariantPropertyEnum.AllSkinToneUniformityAmount)},
            {"FaceSkinToneUniformityAmount", new McPropertyFloat((int)McVariantPropertyEnum.FaceSkinToneUniformityAmount)},
            {"BodySkinToneUniformityAmount", new McPropertyFloat((int)McVariantPropertyEnum.BodySkinToneUniformityAmount)},
            {"LayerOpacity", new McPropertyFloat((int)McVariantPropertyEnum.LayerOpacity)},
            {"Test1", new McPropertyFloat((int)McVariantPropertyEnum.Test1)},
            {"Test2", new McPropertyFloat((int)McVariantPropertyEnum.Test2)},
            {"Test3", new McPropertyFloat((int)McVariantPropertyEnum.Test3)},
            {"Test4", new McPropertyFloat((int)McVariantPropertyEnum.Test4)},
            {"Test5", new McPropertyFloat((int)McVariantPropertyEnum.Test5)},
            {"Test6", new McPropertyFloat((int)McVariantPropertyEnum.Test6)},
            {"Test7", new McPropertyFloat((int)McVariantPropertyEnum.Test7)},
            {"Test8", new McPropertyFloat((int)McVariantPropertyEnum.Test8)},
            {"Test9", new McPropertyFloat((int)McVariantPropertyEnum.Test9)},
            {"Test10", new McPropertyFloat((int)McVariantPropertyEnum.Test10)},
            {"Test11", new McPropertyFloat((int)McVariantPropertyEnum.Test11)},
            {"Test12", new McPropertyFloat((int)McVariantPropertyEnum.Test12)},
            {"Test13", new McPropertyFloat((int)McVariantPropertyEnum.Test13)},
            {"Test14", new McPropertyFloat((int)McVariantPropertyEnum.Test14)},
            {"Test15", new McPropertyFloat((int)McVariantPropertyEnum.Test15)},
            {"Test16", new McPropertyFloat((int)McVariantPropertyEnum.Test16)},
            {"Orientation", new McPropertyEnumWithMapping<Orientation>((int)McVariantPropertyEnum.Orientation, (l, p) => l.TryGetInt(p, out int v) ? (Orientation?)v : null, (l, p, v) => l.SetInt(p, (int)v))},
            {"LCCSideCar", new McPropertyLCCSideCar()},
        };

        /// <summary>
        /// A variant's layer holds the variant's id too; a style's layer (StyleBase) keeps its own
        /// "UUID" beside the values above.
        /// </summary>
        private static readonly Dictionary<string, McProperty> s_variantProperties = new Dictionary<string, McProperty>(s_crossPlatformProperties)
        {
            {"UUID", new McPropertyGuid((int)McVariantPropertyEnum.UUID)},
        };

        /// <summary>
        /// Built after s_variantProperties, which static initialization order guarantees here.
        /// </summary>
        private static readonly Dictionary<int, List<string>> s_mcPlatformEnumToCoPropertyString = BuildPlatformEnumToCoPropertyStringDict(s_variantProperties);

        /// <summary>
        /// Every instance returns the same static table, UUID entry included. A lookup of
        /// "Exposure" gives a McPropertyFloat on McPropertyEnum.EXPOSURE. A lookup of "Flip" gives
        /// the int-backed enum mapping on McVariantPropertyEnum.Flip. A change to this table
        /// therefore reaches all wrappers.
        /// </summary>
        [NotNull] protected override Dictionary<string, McProperty> CrossPlatformProperties => s_variantProperties;

        /// <summary>
        /// Reverse index from an integer key to the property names bound to it, derived once from
        /// the same table as CrossPlatformProperties. A name added to that table therefore appears
        /// here with no further step; for example, the EXPOSURE key leads back to "Exposure".
        /// </summary>
        [NotNull] protected override Dictionary<int, List<string>> McPlatformEnumToCoPropertyString => s_mcPlatformEnumToCoPropertyString;
    }
}
