/*
 * Gathers the string names of adjustment, colour, lens, geometry, style and metadata properties as
 * constants, so every caller spells a name the same way. Two static collections built from these
 * constants describe the metadata names: one maps each to an integer id, the other lists them in
 * order with two extra names. A private set holds the names for which IsUiProperty returns true. A
 * helper builds the companion name for a list property's text form. The collections are filled
 * once by static initializers, while the constants need no initialization at all.
 */
using System.Collections.Generic;

namespace ALLATO.Core
{
    /// <summary>
    /// Static and holds no instance data. Const members are copied into calling assemblies at
    /// compile time, so a changed value reaches another assembly only after that assembly is
    /// rebuilt.
    /// </summary>
    public static class VariantPropertyStrings
    {
        /// <summary>
        /// The property that holds the text form of a list property (its items joined), e.g.
        /// "KeywordsStringRep" for "Keywords".
        /// </summary>
        public static string GetCorrespondingPropertyStringRepFromProperty(string argProperty)
        {
            // Appends the suffix without any check. "ColorTagId" gives "ColorTagIdStringRep", and
            // a null argument gives just "StringRep", because C# concatenation treats null as
            // empty.
            return argProperty + "StringRep";
        }

        /// <summary>
        /// Here each value equals its identifier without the Property suffix. That pattern does not
        /// hold for every constant below, so use the constant itself rather than rebuilding the
        /// text from the identifier.
        /// </summary>
        public const string ProcessingEngineProperty = "ProcessingEngine";
        /// <summary>
        /// Being const, these names can serve as switch case labels and attribute arguments, which
        /// static readonly fields cannot.
        /// </summary>
        public const string LoadedStateProperty = "LoadedState";
        /// <summary>
        /// FilmCurveProperty holds "FilmCurve". Comparisons elsewhere on these strings are exact
        /// text matches unless a caller chooses otherwise.
        /// </summary>
        public const string FilmCurveProperty = "FilmCurve";
        
        // Non-standard color settings
        public const string ColorProfileProperty = "ColorProfile";

        // BW Setting
        public const string BwEnabledProperty = "BwEnabled";
        /// <summary>
        /// Six colour-range names share the "Bw" prefix with BwEnabledProperty. No collection here
        /// groups them, so code that handles all six has to name each one.
        /// </summary>
        public const string BwRedProperty = "BwRed";
        public const string BwYellowProperty = "BwYellow";
        public const string BwBlueProperty = "BwBlue";
        public const string BwGreenProperty = "BwGreen";
        public const string BwCyanProperty = "BwCyan";
        public const string BwMagentaProperty = "BwMagenta";

        /// <summary>
        /// Hue and saturation names come as Light/Dark pairs that differ only in that word, e.g.
        /// "BwDarkHue" against "BwLightHue".
        /// </summary>
        public const string BwLightHueProperty = "BwLightHue";
        public const string BwLightSaturationProperty = "BwLightSaturation";
        public const string BwDarkHueProperty = "BwDarkHue";
        public const string BwDarkSaturationProperty = "BwDarkSaturation";

        // Basic
        public const string WhiteBalanceProperty = "WhiteBalance";
        /// <summary>
        /// ColorBalance has one plain name and three tonal variants formed by appending Shadow,
        /// Midtone or Highlight, e.g. "ColorBalanceMidtone".
        /// </summary>
        public const string ColorBalanceProperty = "ColorBalance";
        public const string ColorBalanceShadowProperty = "ColorBalanceShadow";
        public const string ColorBalanceMidtoneProperty = "ColorBalanceMidtone";
        public const string ColorBalanceHighlightProperty = "ColorBalanceHighlight";

        /// <summary>
        /// Single-value adjustment names; each value is the identifier minus Property, e.g.
        /// "Exposure".
        /// </summary>
        public const string ExposureProperty = "Exposure";
        public const string ContrastProperty = "Contrast";
        public const string BrightnessProperty = "Brightness";
        public const string SaturationProperty = "Saturation";
        /// <summary>
        /// The recovery names put the tone first: "ShadowRecovery" and "HighlightRecovery".
        /// </summary>
        public const string ShadowRecoveryProperty = "ShadowRecovery";
        public const string HighlightRecoveryProperty = "HighlightRecovery";

        // Color Grading
        public const string MidtoneProperty = "Midtone";
        /// <summary>
        /// The suffixes R, G, B and RGB match the member names of ColorXRGB.Channels, so base name
        /// + channel.ToString() gives the same text. For example, "Midtone" + Channels.G gives
        /// "MidtoneG". The same holds for the Shadow, Highlight, TargetShadow and TargetHighlight
        /// groups.
        /// </summary>
        public const string MidtoneRProperty = "MidtoneR";
        public const string MidtoneGProperty = "MidtoneG";
        public const string MidtoneBProperty = "MidtoneB";
        /// <summary>
        /// The RGB variant is a separate name from the plain base name "Midtone".
        /// </summary>
        public const string MidtoneRGBProperty = "MidtoneRGB";

        /// <summary>
        /// Same five-name shape as Midtone: a base name, then R, G, B and RGB variants.
        /// </summary>
        public const string ShadowProperty = "Shadow";
        public const string ShadowRProperty = "ShadowR";
        public const string ShadowGProperty = "ShadowG";
        public const string ShadowBProperty = "ShadowB";
        public const string ShadowRGBProperty = "ShadowRGB";

        /// <summary>
        /// Same five-name shape again, built on "Highlight".
        /// </summary>
        public const string HighlightProperty = "Highlight";
        public const string HighlightRProperty = "HighlightR";
        public const string HighlightGProperty = "HighlightG";
        public const string HighlightBProperty = "HighlightB";
        public const string HighlightRGBProperty = "HighlightRGB";

        // Target Tone
        public const string TargetShadowProperty = "TargetShadow";
        /// <summary>
        /// Target names repeat the pattern on "TargetShadow", e.g. "TargetShadowRGB".
        /// </summary>
        public const string TargetShadowRProperty = "TargetShadowR";
        public const string TargetShadowGProperty = "TargetShadowG";
        public const string TargetShadowBProperty = "TargetShadowB";
        public const string TargetShadowRGBProperty = "TargetShadowRGB";

        /// <summary>
        /// The "TargetHighlight" group mirrors TargetShadow name for name.
        /// </summary>
        public const string TargetHighlightProperty = "TargetHighlight";
        public const string TargetHighlightRProperty = "TargetHighlightR";
        public const string TargetHighlightGProperty = "TargetHighlightG";
        public const string TargetHighlightBProperty = "TargetHighlightB";
        public const string TargetHighlightRGBProperty = "TargetHighlightRGB";

        // Curve
        public const string GradationCurveRedProperty = "GradationCurveRed";
        /// <summary>
        /// Per-channel curve names spell the colour in full ("GradationCurveGreen") instead of
        /// using the single-letter suffixes of the tone groups.
        /// </summary>
        public const string GradationCurveGreenProperty = "GradationCurveGreen";
        public const string GradationCurveBlueProperty = "GradationCurveBlue";
        /// <summary>
        /// GradationCurveProperty is the only curve name here without a colour.
        /// </summary>
        public const string GradationCurveProperty = "GradationCurve";

        // Others
        public const string FilmGrainAmountProperty = "FilmGrainAmount";
        /// <summary>
        /// The four grain names share the "FilmGrain" prefix and end in Amount, Density,
        /// Granularity or Type.
        /// </summary>
        public const string FilmGrainDensityProperty = "FilmGrainDensity";
        public const string FilmGrainGranularityProperty = "FilmGrainGranularity";
        public const string FilmGrainTypeProperty = "FilmGrainType";

        /// <summary>
        /// Unsharp mask names share one prefix and end in Amount, Radius or Threshold.
        /// </summary>
        public const string UnsharpMaskAmountProperty = "UnsharpMaskAmount";
        public const string UnsharpMaskRadiusProperty = "UnsharpMaskRadius";
        public const string UnsharpMaskThresholdProperty = "UnsharpMaskThreshold";

        /// <summary>
        /// Each of these six names ends in "Amount".
        /// </summary>
        public const string ColorNoiseReductionAmountProperty = "ColorNoiseReductionAmount";
        public const string NoiseReductionAmountProperty = "NoiseReductionAmount";
        public const string BandingReductionAmountProperty = "BandingReductionAmount";
        public const string CleanNoiseAmountProperty = "CleanNoiseAmount";
        public const string SurfaceSmoothnessAmountProperty = "SurfaceSmoothnessAmount";
        public const string NoiseDetailsAmountProperty = "NoiseDetailsAmount";

        // Geometry & Crop
        public const string RotationProperty = "Rotation";
        /// <summary>
        /// RotationAdjustmentWithFlipProperty is a separate name from RotationAdjustmentProperty,
        /// which is declared further down.
        /// </summary>
        public const string FlipProperty = "Flip";
        public const string RotationAdjustmentWithFlipProperty = "RotationAdjustmentWithFlip";

        /// <summary>
        /// The three crop names combine Raw or Canvas with Constrained or Unconstrained. Each is
        /// its own string.
        /// </summary>
        public const string CropRawConstrainedProperty = "CropRawConstrained";
        public const string CropRawUnconstrainedProperty = "CropRawUnconstrained";
        public const string CropCanvasConstrainedProperty = "CropCanvasConstrained";

        // Metadata
        public const string KeywordsProperty = "Keywords";

        /// <summary>
        /// Each Iptc name below is also a key in MetaDataPropertiesAndIds and an entry in
        /// MetaDataProperties. A new metadata name declared here is absent from both collections
        /// until it is added to them as well.
        /// </summary>
        public const string IptcContactCreatorProperty = "IptcContactCreator";
        public const string IptcContactCreatorTitleProperty = "IptcContactCreatorTitle";
        public const string IptcContactAddressProperty = "IptcContactAddress";
        public const string IptcContactCityProperty = "IptcContactCity";
        public const string IptcContactStateProperty = "IptcContactState";
        public const string IptcContactPostCodeProperty = "IptcContactPostCode";
        public const string IptcContactCountryProperty = "IptcContactCountry";
        public const string IptcContactPhonesProperty = "IptcContactPhones";
        public const string IptcContactEmailProperty = "IptcContactEmail";
        public const string IptcContactWebSiteProperty = "IptcContactWebSite";

        /// <summary>
        /// Content names use "IptcContent" as prefix. The two category names further down do not
        /// carry that word in their values.
        /// </summary>
        public const string IptcContentHeadlineProperty = "IptcContentHeadline";
        public const string IptcContentDescriptionProperty = "IptcContentDescription";
        public const string IptcContentSubjectCodeProperty = "IptcContentSubjectCode";
        public const string IptcContentDescriptionWriterProperty = "IptcContentDescriptionWriter";

        /// <summary>
        /// Image names use the prefix "IptcImage".
        /// </summary>
        public const string IptcImageDateCreatedProperty = "IptcImageDateCreated";
        public const string IptcImageIntelGenreProperty = "IptcImageIntelGenre";
        /// <summary>
        /// IptcImageSceneProperty's value is "IptcImageSceneProperty", and the City and State
        /// entries below likewise keep "Property" in their values, while their neighbours do not.
        /// Code that matches on text must use these exact values.
        /// </summary>
        public const string IptcImageSceneProperty = "IptcImageSceneProperty";
        public const string IptcImageLocationProperty = "IptcImageLocation";
        public const string IptcImageCityProperty = "IptcImageCityProperty";
        public const string IptcImageStateProperty = "IptcImageStateProperty";
        public const string IptcImageCountryProperty = "IptcImageCountry";
        public const string IptcImageCountryCodeProperty = "IptcImageCountryCode";

        /// <summary>
        /// Status names use the prefix "IptcStatus". The value "IptcStatusCopyRightNotice" keeps
        /// the capital R.
        /// </summary>
        public const string IptcStatusTitleProperty = "IptcStatusTitle";
        public const string IptcStatusJobIDProperty = "IptcStatusJobID";
        public const string IptcStatusInstructionsProperty = "IptcStatusInstructions";
        public const string IptcStatusProviderProperty = "IptcStatusProvider";
        public const string IptcStatusSourceProperty = "IptcStatusSource";
        public const string IptcStatusCopyRightNoticeProperty = "IptcStatusCopyRightNotice";
        public const string IptcStatusUsageTermsProperty = "IptcStatusUsageTerms";

        /// <summary>
        /// Rating has no Iptc prefix but sits in both metadata collections, first in each.
        /// </summary>
        public const string RatingProperty = "Rating";
        /// <summary>
        /// The values drop the "Content" word: "IptcSupplementalCategories" and "IptcCategory".
        /// </summary>
        public const string IptcContentSupplementalCategoriesProperty = "IptcSupplementalCategories";
        public const string IptcContentCategoryProperty = "IptcCategory";

        /// <summary>
        /// The three Getty names map to -1 in MetaDataPropertiesAndIds, the only entries there
        /// without a positive id.
        /// </summary>
        public const string IptcGettyPersonalityProperty = "IptcGettyPersonality";
        public const string IptcGettyParentMEIDProperty = "IptcGettyParentMEID";
        public const string IptcGettyOriginalFileNameProperty = "IptcGettyOriginalFileName";

        // Distortion Correction
        public const string FocalLengthProperty = "FocalLength";
        /// <summary>
        /// FocalLength and Aperture appear in MetaDataProperties but not in
        /// MetaDataPropertiesAndIds. An indexer lookup of either in the dictionary throws
        /// KeyNotFoundException, so use TryGetValue or ContainsKey when walking the list.
        /// </summary>
        public const string ApertureProperty = "Aperture";

        /// <summary>
        /// Shift and Tilt each pair a value name with a Direction name.
        /// </summary>
        public const string ShiftProperty = "Shift";
        public const string ShiftDirectionProperty = "ShiftDirection";
        public const string TiltProperty = "Tilt";
        public const string TiltDirectionProperty = "TiltDirection";
        public const string LensShiftXYProperty = "LensShiftXY";
        public const string ImageFocalLengthProperty = "ImageFocalLength";

        /// <summary>
        /// Five chromatic-aberration names share this prefix. ChromaticAberrationOriginProperty has
        /// the same text as the ChromaticAberrationOrigin enum's type name.
        /// </summary>
        public const string ChromaticAberrationCustomProperty = "ChromaticAberrationCustom";
        public const string ChromaticAberrationLensProperty = "ChromaticAberrationLens";
        public const string ChromaticAberrationEnabledProperty = "ChromaticAberrationEnabled";
        public const string ChromaticAberrationOriginProperty = "ChromaticAberrationOrigin";
        public const string ChromaticAberrationCustomNameProperty = "ChromaticAberrationCustomName";

        /// <summary>
        /// This name is in UiProperties, so IsUiProperty returns true for it.
        /// </summary>
        public const string ChromaticAberrationValidProperty = "ChromaticAberrationValid";

        /// <summary>
        /// PurpleFringingValidProperty is also in UiProperties. PurpleFringingAmountProperty is
        /// declared separately further down.
        /// </summary>
        public const string PurpleFringingProperty = "PurpleFringing";
        public const string PurpleFringingValidProperty = "PurpleFringingValid";

        /// <summary>
        /// "LensLightFallOff" has a capital O, while the Lcc names below use "Falloff". Ordinal
        /// comparison treats these as different text.
        /// </summary>
        public const string LensLightFallOffAmountProperty = "LensLightFallOffAmount";
        public const string LensLightFallOffCurveProperty = "LensLightFallOffCurve";
        public const string LensLightFallOffValidProperty = "LensLightFallOffValid";

        /// <summary>
        /// Names in this group all start with "LensLcc".
        /// </summary>
        public const string LensLccLightFalloffProperty = "LensLccLightFalloff";
        public const string LensLccDustRemovalEnabledProperty = "LensLccDustRemovalEnabled";
        /// <summary>
        /// LensLccLightFalloffValidProperty ends in "Valid" but is not in UiProperties, so
        /// IsUiProperty returns false for it. LensLccDustRemovalValidProperty is in the set.
        /// </summary>
        public const string LensLccLightFalloffValidProperty = "LensLccLightFalloffValid";
        public const string LensLccDustRemovalValidProperty = "LensLccDustRemovalValid";
        public const string LensLccLightFalloffAmountProperty = "LensLccLightFalloffAmount";
        public const string LensLccBitmapHashProperty = "LensLccBitmapHash";

        /// <summary>
        /// Amount name for purple fringing, kept apart from PurpleFringingProperty and
        /// PurpleFringingValidProperty above.
        /// </summary>
        public const string PurpleFringingAmountProperty = "PurpleFringingAmount";

        /// <summary>
        /// LensRadialBlurValidProperty is in UiProperties. The two curve names differ only in
        /// Radial and Transverse.
        /// </summary>
        public const string LensRadialBlurValidProperty = "LensRadialBlurValid";
        public const string LensRadialBlurAmountProperty = "LensRadialBlurAmount";
        public const string LensRadialBlurRadialCurveProperty = "LensRadialBlurRadialCurve";
        public const string LensRadialBlurTransverseCurveProperty = "LensRadialBlurTransverseCurve";

        public const string LensOpticCenterEnabledProperty = "LensOpticCenterEnabled";
        public const string LensOpticCenterProperty = "LensOpticCenter";

        /// <summary>
        /// Red and blue fringing each get Shift, Ra and Strength curve names, with the colour word
        /// placed after "LensChromaFringing".
        /// </summary>
        public const string LensChromaFringingRedShiftCurveProperty = "LensChromaFringingRedShiftCurve";
        public const string LensChromaFringingRedRaCurveProperty = "LensChromaFringingRedRaCurve";
        public const string LensChromaFringingRedStrengthCurveProperty = "LensChromaFringingRedStrengthCurve";


        /// <summary>
        /// Blue mirrors the red group name for name.
        /// </summary>
        public const string LensChromaFringingBlueShiftCurveProperty = "LensChromaFringingBlueShiftCurve";
        public const string LensChromaFringingBlueRaCurveProperty = "LensChromaFringingBlueRaCurve";
        /// <summary>
        /// The value sits on the following line, "LensChromaFringingBlueStrengthCurve".
        /// </summary>
        public const string LensChromaFringingBlueStrengthCurveProperty =
            "LensChromaFringingBlueStrengthCurve";

        /// <summary>
        /// LensGeometricAberrationValidProperty is in UiProperties.
        /// </summary>
        public const string LensGeometricAberrationValidProperty = "LensGeometricAberrationValid";
        public const string LensGeometricAberrationCurveProperty = "LensGeometricAberrationCurve";
        public const string LensGeometricAberrationAmountProperty = "LensGeometricAberrationAmount";
        public const string LensGeometricAberrationTypeProperty = "LensGeometricAberrationType";
        public const string LensGeometricAberrationScaleProperty = "LensGeometricAberrationScale";

        /// <summary>
        /// LensIdProperty is "LensId" and LensRevisionIdProperty is "LensRevisionId".
        /// </summary>
        public const string LensIdProperty = "LensId";
        public const string LensRevisionIdProperty = "LensRevisionId";
        /// <summary>
        /// The value "LensID_CO6_and_Lower" differs from the identifier and from LensIdProperty in
        /// both case and form.
        /// </summary>
        public const string LensIdLegacyProperty = "LensID_CO6_and_Lower";

        /// <summary>
        /// LensColorCastValidProperty is in UiProperties.
        /// </summary>
        public const string LensColorCastProperty = "LensColorCast";
        public const string LensColorCastValidProperty = "LensColorCastValid";

        /// <summary>
        /// Vignetting names share the "LensVignetting" prefix and end in Amount, Enabled, Center or
        /// Shape.
        /// </summary>
        public const string LensVignettingAmountProperty = "LensVignettingAmount";
        public const string LensVignettingEnabledProperty = "LensVignettingEnabled";
        public const string LensVignettingCenterProperty = "LensVignettingCenter";
        public const string LensVignettingShapeProperty = "LensVignettingShape";

        /// <summary>
        /// The seven keystone names share the "Keystone" prefix.
        /// </summary>
        public const string KeystoneAmountProperty = "KeystoneAmount";
        public const string KeystoneAspectProperty = "KeystoneAspect";
        public const string KeystoneFocalLengthProperty = "KeystoneFocalLength";
        public const string KeystoneHProperty = "KeystoneH";
        public const string KeystoneVProperty = "KeystoneV";
        public const string KeystoneTiltXProperty = "KeystoneTiltX";
        public const string KeystoneTiltYProperty = "KeystoneTiltY";

        /// <summary>
        /// Both Allow names are plain text equal to the identifier minus Property.
        /// </summary>
        public const string AllowDistortedCornersProperty = "AllowDistortedCorners";
        public const string AllowCropOutsideOfImageProperty = "AllowCropOutsideOfImage";
        /// <summary>
        /// Skin and advanced colour corrections each have a list name and a Selected name.
        /// </summary>
        public const string SkinColorCorrectionsProperty = "SkinColorCorrections";
        public const string SelectedSkinColorCorrectionProperty = "SelectedSkinColorCorrection";
        public const string AdvancedColorCorrectionsProperty = "AdvancedColorCorrections";
        public const string SelectedAdvancedColorCorrectionProperty =
            "SelectedAdvancedColorCorrection";

        /// <summary>
        /// The basic colour correction follows the same list-plus-Selected pattern.
        /// </summary>
        public const string BasicColorCorrectionProperty = "BasicColorCorrection";
        public const string SelectedBasicColorCorrectionProperty = "SelectedBasicColorCorrection";

        /// <summary>
        /// Style names carry "Style" in their values, apart from the one on the next line.
        /// </summary>
        public const string StyleNameProperty = "StyleName";
        /// <summary>
        /// The value is just "UUID", not "StyleUUID".
        /// </summary>
        public const string StyleUUIDProperty = "UUID";
        public const string StyleSourceProperty = "StyleSource";
        public const string StyleModifiedProperty = "StyleModified";
        public const string StyleProcessingEngineProperty = "StyleProcessingEngine";

        /// <summary>
        /// Two size names, "CanvasSize" and "ImageDimensions".
        /// </summary>
        public const string CanvasSizeProperty = "CanvasSize";
        public const string ImageDimensionsProperty = "ImageDimensions";

        /// <summary>
        /// Both relative names start with "Relative". SpotsProperty further down has a different
        /// value.
        /// </summary>
        public const string RelativeSpotsProperty = "RelativeSpots";
        public const string RelativeDustProperty = "RelativeDust";

        /// <summary>
        /// The values are "Lccid" and "LccDisplayName", lower-case after the first letter, unlike
        /// the identifiers.
        /// </summary>
        public const string LCCIDProperty = "Lccid";
        public const string LCCDisplayNameProperty = "LccDisplayName";

        /// <summary>
        /// LccProfileOverwritePathProperty keeps the "Lcc" spelling in both identifier and value.
        /// </summary>
        public const string TechnicalProcessingMethodProperty = "TechnicalProcessingMethod";
        public const string MetadataBasicLabelProperty = "MetadataBasicLabel";
        public const string LccProfileOverwritePathProperty = "LccProfileOverwritePath";

        // Orientation
        public const string ContainsOrientation = "ContainsOrientation";

        /// <summary>
        /// The three clarity names share the "Clarity" prefix.
        /// </summary>
        public const string ClarityProperty = "Clarity";
        public const string ClarityStructureProperty = "ClarityStructure";
        public const string ClarityMethodProperty = "ClarityMethod";

        /// <summary>
        /// The values follow the identifiers here, except SpotsProperty on the following lines.
        /// </summary>
        public const string MoireAmountProperty = "MoireAmount";
        public const string MoirePatternProperty = "MoirePattern";
        public const string ColorTagIdProperty = "ColorTagId";
        public const string ProcessHistoryProperty = "ProcessHistory";
        /// <summary>
        /// The value is "SpotRemovalList", not "Spots".
        /// </summary>
        public const string SpotsProperty = "SpotRemovalList";
        public const string CorrespondingPointsProperty = "CorrespondingPoints";
        public const string LocalAdjustmentsLayersProperty = "LocalAdjustmentsLayers";
        public const string SelectedLayerIndexProperty = "SelectedLayerIndex";
        public const string ImageEditedExternallyProperty = "ImageEditedExternally";
        public const string LocalAdjustmentsBrushSizeProperty = "LocalAdjustmentsBrushSize";
        public const string LocalAdjustmentsBrushHardnessProperty = "LocalAdjustmentsBrushHardness";
        public const string SpotSizeProperty = "SpotSize";

        /// <summary>
        /// Temperature and tint names extend "WhiteBalance", which is declared in the Basic group.
        /// </summary>
        public const string WhiteBalanceTemperatureProperty = "WhiteBalanceTemperature";
        public const string WhiteBalanceTintProperty = "WhiteBalanceTint";

        /// <summary>
        /// The identifier spells "ID" but the value is "LegacyLensId_CO4_6". It is separate from
        /// LensIdLegacyProperty.
        /// </summary>
        public const string LegacyLensID_CO4_6 = "LegacyLensId_CO4_6";
        public const string RotationAdjustmentProperty = "RotationAdjustment";
        public const string LCCHandleProperty = "LCCHandle";

        /// <summary>
        /// Keys are compared by the default string comparer, which is ordinal and case-sensitive,
        /// so "rating" finds nothing. A key listed twice would make the initializer throw
        /// ArgumentException during static initialization, and every later use of the class would
        /// then fail with TypeInitializationException. Three keys share -1, so the values cannot be
        /// inverted into a lookup without losing entries. readonly fixes only the reference, so any
        /// caller's Add or Remove changes the dictionary for everyone.
        /// </summary>
        public static readonly Dictionary<string, int> MetaDataPropertiesAndIds = new Dictionary<string, int>
                                                                                      {
                                                                                          { RatingProperty, 242 },
                                                                                          { ColorTagIdProperty, 10 },
                                                                                          { KeywordsProperty, 25 },

                                                                                          { IptcContactCreatorProperty, 80 },
                                                                                          { IptcContactCreatorTitleProperty, 85 },
                                                                                          { IptcContactAddressProperty, 208 },
                                                                                          { IptcContactCityProperty, 209 },
                                                                                          { IptcContactStateProperty, 210 },
                                                                                          { IptcContactPostCodeProperty, 211 },
                                                                                          { IptcContactCountryProperty, 212 },
                                                                                          { IptcContactPhonesProperty, 213 },
                                                                                          { IptcContactEmailProperty, 214 },
                                                                                          { IptcContactWebSiteProperty, 215 },

                                                                                          { IptcContentHeadlineProperty, 105 },
                                                                                          { IptcContentDescriptionProperty, 120 },
                                                                                          { IptcContentSubjectCodeProperty, 12 },
                                                                                          { IptcContentDescriptionWriterProperty, 122 },

                                                                                          { IptcImageDateCreatedProperty, 55 },
                                                                                          { IptcImageIntelGenreProperty, 225 },
                                                                                          { IptcImageSceneProperty, 224 },
                                                                                          { IptcImageLocationProperty, 92 },
                                                                                          { IptcImageCityProperty, 90 },
                                                                                          { IptcImageStateProperty, 95 },
                                                                                          { IptcImageCountryProperty, 101 },
                                                                                          { IptcImageCountryCodeProperty, 100 },

                                                                                          { IptcStatusTitleProperty, 5 },
                                                                                          { IptcStatusJobIDProperty, 103 },
                                                                                          { IptcStatusInstructionsProperty, 40 },
                                                                                          { IptcStatusProviderProperty, 110 },
                                                                                          { IptcStatusSourceProperty, 115 },
                                                                                          { IptcStatusCopyRightNoticeProperty, 116 },
                                                                                          { IptcStatusUsageTermsProperty, 226 },

                                                                                          { IptcContentSupplementalCategoriesProperty, 20 },
                                                                                          { IptcContentCategoryProperty, 15 },

                                                                                          { IptcGettyParentMEIDProperty, -1 },
                                                                                          { IptcGettyOriginalFileNameProperty, -1 },
                                                                                          { IptcGettyPersonalityProperty, -1 }
                                                                                      };

        /// <summary>
        /// Holds the same 37 names as MetaDataPropertiesAndIds in the same order, followed by
        /// FocalLength and Aperture, 39 in all. The initializers use only const fields, so their
        /// position in the class does not affect their values. As with the dictionary, readonly
        /// does not stop callers from changing the list's contents.
        /// </summary>
        public static readonly List<string> MetaDataProperties = new List<string>
                                                                                      {
                                                                                          RatingProperty,
                                                                                          ColorTagIdProperty,
                                                                                          KeywordsProperty,

                                                                                          IptcContactCreatorProperty,
                                                                                          IptcContactCreatorTitleProperty,
                                                                                          IptcContactAddressProperty,
                                                                                          IptcContactCityProperty,
                                                                                          IptcContactStateProperty,
                                                                                          IptcContactPostCodeProperty,
                                                                                          IptcContactCountryProperty,
                                                                                          IptcContactPhonesProperty,
                                                                                          IptcContactEmailProperty,
                                                                                          IptcContactWebSiteProperty,

                                                                                          IptcContentHeadlineProperty,
                                                                                          IptcContentDescriptionProperty,
                                                                                          IptcContentSubjectCodeProperty,
                                                                                          IptcContentDescriptionWriterProperty,

                                                                                          IptcImageDateCreatedProperty,
                                                                                          IptcImageIntelGenreProperty,
                                                                                          IptcImageSceneProperty,
                                                                                          IptcImageLocationProperty,
                                                                                          IptcImageCityProperty,
                                                                                          IptcImageStateProperty,
                                                                                          IptcImageCountryProperty,
                                                                                          IptcImageCountryCodeProperty,

                                                                                          IptcStatusTitleProperty,
                                                                                          IptcStatusJobIDProperty,
                                                                                          IptcStatusInstructionsProperty,
                                                                                          IptcStatusProviderProperty,
                                                                                          IptcStatusSourceProperty,
                                                                                          IptcStatusCopyRightNoticeProperty,
                                                                                          IptcStatusUsageTermsProperty,

                                                                                          IptcContentSupplementalCategoriesProperty,
                                                                                          IptcContentCategoryProperty,

                                                                                          IptcGettyParentMEIDProperty,
                                                                                          IptcGettyOriginalFileNameProperty,
                                                                                          IptcGettyPersonalityProperty,
                                                                                          FocalLengthProperty,
                                                                                          ApertureProperty                                                                                          
                                                                                      };

        /// <summary>
        /// These names have no Property suffix in either identifier or value. The Before and After
        /// style-change names form a pair.
        /// </summary>
        public const string ResetGeometry = "ResetGeometry";
        public const string ResetColor = "ResetColor";
        public const string ResetDetail = "ResetDetail";
        public const string BeforeInternalStyleChange = "BeforeInternalStyleChange";
        public const string AfterInternalStyleChange = "AfterInternalStyleChange";

        //Used for testing of new setting
        public const string Test1Property = "Test1";
        /// <summary>
        /// The test names are "Test1" through "Test8".
        /// </summary>
        public const string Test2Property = "Test2";
        public const string Test3Property = "Test3";
        public const string Test4Property = "Test4";
        public const string Test5Property = "Test5";
        public const string Test6Property = "Test6";
        public const string Test7Property = "Test7";
        public const string Test8Property = "Test8";
        /// <summary>
        /// "Style" is a separate name from StyleNameProperty and the other Style-prefixed values
        /// above.
        /// </summary>
        public const string Style = "Style";

        /// <summary>
        /// Private, so only IsUiProperty reads it. It holds seven names, all ending in "Valid".
        /// Lookups are ordinal and case-sensitive.
        /// </summary>
        private static readonly HashSet<string> UiProperties = new HashSet<string>
        {
            LensColorCastValidProperty,
            LensGeometricAberrationValidProperty,
            LensLightFallOffValidProperty,
            LensLccDustRemovalValidProperty,
            LensRadialBlurValidProperty,
            ChromaticAberrationValidProperty,
            PurpleFringingValidProperty,
        };

        /// <summary>
        /// Returns true only for the seven names in UiProperties. A null argument returns false
        /// rather than throwing, because HashSet accepts null. "chromaticaberrationvalid" also
        /// returns false, because matching is case-sensitive.
        /// </summary>
        public static bool IsUiProperty(string propertyName)
        {
            return UiProperties.Contains(propertyName);
        }
    }
}
