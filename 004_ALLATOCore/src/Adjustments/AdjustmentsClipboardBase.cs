/*
 * Builds the list of clipboard entries used to copy and paste image adjustments and metadata
 * between variants, property sets and styles. MakeListOfClipboardEntries appends every entry in a
 * fixed order. Licence-gated entries get a FeatureEnabled flag from Caps unless capabilities are
 * ignored, and AddMetadataEntriesToList supplies the metadata part.
 * PropertySetToAdjustmentsClipboardEntryList runs that builder, keeps only entries whose affected
 * keys are set in a settings set, and copies values from it. It then drops disabled features
 * through RemoveDisabledFeatures, which has to run after the copy because some FeatureEnabled
 * getters read copied values. A separate helper recreates every variant of one image on another.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.OpenCore;
using ALLATO.Core.Adjustments.Entries;
using ALLATO.Core.Dehaze;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using ImgCore;

namespace ALLATO.Core.Adjustments
{
    /// <summary>
    /// All members shown are static or const, so these helpers need no instance.
    /// </summary>
    public class AdjustmentsClipboard : Disposable
    {
        /// <summary>
        /// CopyApply writes the copied values onto the target; Clone makes the target an exact
        /// copy, e.g. when a style or layer is duplicated.
        /// </summary>
        public enum PasteOperation
        {
            CopyApply,
            Clone
        }

        public const string SourceProperty = "Source";
        public const string EntriesProperty = "Entries";

        /// <summary>
        /// Entry names, compared with AdjustmentsClipboardEntry.Name;
        /// LensLccLightFalloffGroupProperty, for example, must match the group name given at
        /// creation for RemoveDisabledFeatures to exempt that group.
        /// </summary>
        public const string LevelsProperty = "Levels";
        public const string TargetLevelsProperty = "TargetLevels";
        public const string ChromaticAberrationProperty = "ChromaticAberration";
        public const string LensGeometricAberrationProperty = " LensGeometricAberration";
        public const string LensRadialBlurProperty = "LensRadialBlur";
        public const string LensLightFallOffProperty = "LensLightFallOff";
        public const string LensVignettingProperty = "LensVignetting";
        public const string LensProfileProperty = "LensProfile";
        public const string SpotTypeSpotProperty = "SpotTypeSpot";
        public const string SpotTypeDustProperty = "SpotTypeDust";
        public const string SpotTypeBlackProperty = "SpotTypeBlack";
        public const string SpotTypeCloneProperty = "SpotTypeClone";
        /// <summary>
        /// These two name groups, not settings keys; the per-channel keys they cover are in the
        /// arrays below.
        /// </summary>
        public const string BWColorSensitivityProperty = "BWColors";
        public const string BWSplitTonesProperty = "BWMidtones";
        public const string ClarityProperty = "ClarityAmountMethod";
        public const string LensLccLightFalloffGroupProperty = "LensLccLightFalloffGroup";
        public const string FilmGrainProperty = "FilmGrainEntries";
        public const string ColorBalanceGroupProperty = "ColorBalanceGroup";

        /// <summary>
        /// Six settings keys, each wrapped in its own float entry inside the BWColors group, so one
        /// licence flag covers all of them.
        /// </summary>
        private static readonly string[] BWColorSensitivityProperties = new string[] { "BwBlue", "BwYellow", "BwCyan", "BwGreen", "BwRed", "BwMagenta" };
        /// <summary>
        /// Four hue and saturation keys for the split-tone group, gated by the split-tone feature
        /// rather than the plain black-and-white one.
        /// </summary>
        private static readonly string[] BWSplitTonesProperties = new string[] { "BwLightHue", "BwLightSaturation", "BwDarkHue", "BwDarkSaturation" };

        /// <summary>
        /// Builds entries from a settings set alone. Entries that touch no key set in ps are
        /// dropped, and the rest start checked only when they differ from the default. With
        /// doNotCopyZeroValues, the entries holding default values are also made inactive.
        /// </summary>
        public static AdjustmentsClipboardEntryList PropertySetToAdjustmentsClipboardEntryList(IReadOnlyPropertySet ps, CoProcessingEngine engine, bool doNotCopyZeroValues, bool preventLocalFilesManipulation, bool doUndoRedoForRetouchingAsWell, bool isStyle, IColorProfileLibrary colorProfileLibrary, MaskRegenerationManagers aiMaskingManager = null, bool includeBrushSettings = false)
        {
            AdjustmentsClipboardEntryList entries = new AdjustmentsClipboardEntryList(engine);
            // Capabilities are not ignored here, so gated entries carry the real Caps result;
            // auto-select rules stay on (false means not ignored) and the dehaze entry gets a
            // no-op calculator.
            MakeListOfClipboardEntries(entries, false, preventLocalFilesManipulation, false, colorProfileLibrary, new NoopDehazeAutoPropertiesCalculator(), aiMaskingManager, isStyle, includeBrushSettings);
            // Drops the style-stack entry added under the name "Style", so a list built from a
            // settings set never contains a style stack.
            entries.Remove("Style");
            // Keys explicitly present in ps; entries are matched on key presence, not on values.
            var setKeys = ps.GetSetKeys();
            // An entry stays if any of its affected keys is set: a levels entry covering Shadow,
            // Midtone and Highlight stays when ps sets only Midtone. ToArray takes a snapshot of
            // the matches, so removing them does not change the sequence being walked.
            foreach (AdjustmentsClipboardEntry localEntry in entries.Where(e => !e.AffectedProperties.Intersect(setKeys).Any()).ToArray())
            {
                entries.Remove(localEntry);
            }
            foreach (AdjustmentsClipboardEntry localEntry in entries)
            {
                // No variant is passed, so each entry must read only from ps.
                localEntry.Copy(null, ps);
                // Non-default entries start ticked; a key that is set but still equals its default
                // gives an unticked entry.
                localEntry.IsChecked = !localEntry.IsDefaultValue;
                // Default entries stay in the list but become inactive instead of being removed.
                if (doNotCopyZeroValues && localEntry.IsDefaultValue)
                {
                    localEntry.IsActive = false;
                }
            }
            // Runs after copying because FeatureEnabled on the levels entries depends on the
            // copied colours; the returned flag is not needed here.
            RemoveDisabledFeatures(entries);
            return entries;
        }

        /// <summary>
        /// Removes each entry whose FeatureEnabled is false and returns whether any removed entry
        /// held a non-default value. The walk runs from the end, so RemoveAt(i) never shifts an
        /// entry not yet visited; the optional list therefore receives entries in reverse list
        /// order. The light-falloff group is removed silently and never sets the flag. Example: [A
        /// disabled non-default, B enabled, C disabled default] removes C, then A, returns true and
        /// adds only A.
        /// </summary>
        protected static bool RemoveDisabledFeatures(AdjustmentsClipboardEntryList argList, List<AdjustmentsClipboardEntry> argRemovedNonDefaultEntries = null)
        {
            bool removedNonDiffaultAdjustmentsDueToFeaturesDisabled = false;
            // don't use LINQ to remove disabled adjustments to keep the argRemovedNonDefaultEntries list consistent
            for (int i = (argList.Count - 1); i >= 0; i--)
            {
                var entry = argList[i];
                if (entry.FeatureEnabled)
                {
                    continue;
                }
                argList.RemoveAt(i);
                if (entry.Name != LensLccLightFalloffGroupProperty && !entry.IsDefaultValue)
                {
                    removedNonDiffaultAdjustmentsDueToFeaturesDisabled = true;
                    if (argRemovedNonDefaultEntries != null)
                    {
                        argRemovedNonDefaultEntries.Add(entry);
                    }
                }
            }
            return removedNonDiffaultAdjustmentsDueToFeaturesDisabled;
        }

        /// <summary>
        /// True whenever capabilities are ignored, so every gated entry is then enabled; otherwise
        /// whatever Caps.Has reports for the feature.
        /// </summary>
        private static bool HasFeature(Feature feature, bool ignoreProgramCapabilities)
        {
            return ignoreProgramCapabilities || Caps.Has(feature);
        }

        /// <summary>
        /// Each feature flag is read once at the start and shared by every entry it gates.
        /// argIgnoreAutoSelectBusinessRules reaches only the metadata entries and the Spot removal
        /// entry. isStyle only decides whether metadata is added. The order of Add calls is the
        /// order of the resulting list.
        /// </summary>
        public static void MakeListOfClipboardEntries(AdjustmentsClipboardEntryList entries, bool argIgnoreAutoSelectBusinessRules, bool preventLocalFilesManipulation, bool ignoreProgramCapabilities, IColorProfileLibrary colorProfileLibrary, IDehazeAutoPropertiesCalculator dehazeAutoCalculator, MaskRegenerationManagers aiMaskingManager, bool isStyle, bool includeBrushSettings)
        {
            var hasFeatureRgbLevels = HasFeature(Feature.IndividualLevelsAndCurves, ignoreProgramCapabilities);
            var hasFeatureColorBalance = HasFeature(Feature.ColorBalanceTool, ignoreProgramCapabilities);
            var hasFeatureBWColors = HasFeature(Feature.BlackWhite, ignoreProgramCapabilities);
            var hasFeatureBWMixer = HasFeature(Feature.BlackWhiteSplitTone, ignoreProgramCapabilities);
            var hasFeatureFuGeometry = HasFeature(Feature.KeystoneTool, ignoreProgramCapabilities);
            var hasFeatureMoire = HasFeature(Feature.MoireTool, ignoreProgramCapabilities);
            var hasFeatureFuSpotRemoval = HasFeature(Feature.SpotRemoval, ignoreProgramCapabilities);
            var hasFeatureFuClarity = HasFeature(Feature.ClarityTool, ignoreProgramCapabilities);
            var hasFeatureFuColorCorrection = HasFeature(Feature.SelectiveColorTool, ignoreProgramCapabilities);
            var hasFeatureFuPersonalitiesMc = HasFeature(Feature.SelectiveColorToolAdvanced, ignoreProgramCapabilities);
            var hasFeatureLensEquipment = HasFeature(Feature.LensCorrection, ignoreProgramCapabilities);
            var hasFeatureLenses = HasFeature(Feature.LCC, ignoreProgramCapabilities);
            var hasFeatureFuLocals = HasFeature(Feature.LocalAdjustments, ignoreProgramCapabilities);
            var hasFeatureFuMulti = HasFeature(Feature.Styles, ignoreProgramCapabilities);
            var hasFeatureFuTechnicalProcessingMethod = HasFeature(Feature.TechnicalProcessingMethod, ignoreProgramCapabilities);
            var hasFeatureFuGrain = HasFeature(Feature.FilmGrainTool, ignoreProgramCapabilities);
            // Entries without a FeatureEnabled stay available whatever the licence.
            entries.Add(new AdjustmentsClipboardColorProfileEntry());
            entries.Add(new AdjustmentsClipboardFilmCurveEntry(colorProfileLibrary));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Exposure"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Contrast"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Brightness"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Saturation"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("ShadowRecovery"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("HighlightRecovery"));
            // Gets the calculator the caller passed; lists built from a settings set receive the
            // no-op one.
            entries.Add(new AdjustmentsClipboardDehazeAmountEntry(dehazeAutoCalculator));

            entries.Add(new AdjustmentsClipboardGroupOfEntries(BWColorSensitivityProperty, BWColorSensitivityProperties.Select(p => new AdjustmentsClipboardSimpleEntry<float>(p)).ToArray()) { FeatureEnabled = hasFeatureBWColors });
            entries.Add(new AdjustmentsClipboardGroupOfEntries(BWSplitTonesProperty, BWSplitTonesProperties.Select(p => new AdjustmentsClipboardSimpleEntry<float>(p)).ToArray()) { FeatureEnabled = hasFeatureBWMixer });
            // BwEnabled sits outside both groups and is not gated, so the on/off switch is copied
            // even when both black-and-white groups are disabled.
            entries.Add(new AdjustmentsClipboardSimpleEntry<bool>("BwEnabled"));


            // Curves depend on the individual levels-and-curves feature; white balance next to
            // them is not gated.
            entries.Add(new AdjustmentsClipboardCurvesEntry() { FeatureEnabled = hasFeatureRgbLevels });
            entries.Add(new AdjustmentsClipboardWhiteBalanceEntry());

            entries.Add(new AdjustmentsClipboardColorBalanceEntry() { FeatureEnabled = hasFeatureColorBalance });

            entries.Add(new AdjustmentsClipboardSimpleEntry<CanvasFlip>("Flip"));
            entries.Add(new AdjustmentsClipboardOrientationEntry());
            entries.Add(new AdjustmentsClipboardRotationEntry());
            // Each keystone value is its own entry and can be ticked separately, although one flag
            // gates all four.
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneAmount") { FeatureEnabled = hasFeatureFuGeometry });
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneAspect") { FeatureEnabled = hasFeatureFuGeometry });
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneTiltX") { FeatureEnabled = hasFeatureFuGeometry });
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneTiltY") { FeatureEnabled = hasFeatureFuGeometry });
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskAmount"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskRadius"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskThreshold"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskHalo"));
            // Sharpening and noise values are ungated; NoiseDetailsAmount and
            // SurfaceSmoothnessAmount are copied as int, the rest as float.
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("NoiseReductionAmount"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("ColorNoiseReductionAmount"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<int>("NoiseDetailsAmount"));
            entries.Add(new AdjustmentsClipboardSimpleEntry<int>("SurfaceSmoothnessAmount"));

            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("CleanNoiseAmount"));
            // The group carries the grain flag, so all four values stay or go together.
            entries.Add(new AdjustmentsClipboardGroupOfEntries(FilmGrainProperty,
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainAmount"),
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainDensity"),
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainGranularity"),
                new AdjustmentsClipboardSimpleEntry<FilmGrainType>("FilmGrainType")) { FeatureEnabled = hasFeatureFuGrain });

            // Styles carry no metadata.
            if (!isStyle)
            {
                // Metadata entries are inserted at this point, between the grain group and the
                // moire entries.
                AddMetadataEntriesToList(entries, argIgnoreAutoSelectBusinessRules);
            }

            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("MoireAmount") { FeatureEnabled = hasFeatureMoire });
            entries.Add(new AdjustmentsClipboardSimpleEntry<int>("MoirePattern") { FeatureEnabled = hasFeatureMoire });
            // Black, Clone and Dust pass false as the third argument; only Spot receives the
            // negation of argIgnoreAutoSelectBusinessRules.
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeBlackProperty, IC_SpotRemovalType.spotRemovalBlack, false) { FeatureEnabled = hasFeatureFuSpotRemoval });
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeCloneProperty, IC_SpotRemovalType.spotRemovalClone, false) { FeatureEnabled = hasFeatureFuSpotRemoval });
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeDustProperty, IC_SpotRemovalType.spotRemovalDust, false) { FeatureEnabled = hasFeatureFuSpotRemoval });
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeSpotProperty, IC_SpotRemovalType.spotRemovalSpot, !argIgnoreAutoSelectBusinessRules) { FeatureEnabled = hasFeatureFuSpotRemoval });
            // Clarity and its method move as one group, while ClarityStructure is a separate entry
            // under the same flag.
            entries.Add(new AdjustmentsClipboardGroupOfEntries(ClarityProperty,
                new AdjustmentsClipboardSimpleEntry<float>("Clarity"), new AdjustmentsClipboardSimpleEntry<ClarityMethod>("ClarityMethod")) { FeatureEnabled = hasFeatureFuClarity });
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("ClarityStructure") { FeatureEnabled = hasFeatureFuClarity });

            entries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("BasicColorCorrection") { FeatureEnabled = hasFeatureFuColorCorrection });
            // Advanced and skin corrections both depend on the advanced selective-colour feature,
            // unlike the basic list.
            entries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("AdvancedColorCorrections") { FeatureEnabled = hasFeatureFuPersonalitiesMc });
            entries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("SkinColorCorrections") { FeatureEnabled = hasFeatureFuPersonalitiesMc });

            // Two lens flags apply here: hasFeatureLensEquipment gates the profile, aberration,
            // fringing and fall-off entries, and hasFeatureLenses gates the LCC-based ones.
            entries.Add(new AdjustmentsClipboardLensProfile() { FeatureEnabled = hasFeatureLensEquipment });
            entries.Add(new AdjustmentsClipboardLCC() { FeatureEnabled = hasFeatureLenses });
            entries.Add(new AdjustmentsClipboardSimpleLensEntry<bool>("LensColorCast") { FeatureEnabled = hasFeatureLenses });
            // Must keep the name LensLccLightFalloffGroupProperty, which RemoveDisabledFeatures
            // leaves out of its report.
            entries.Add(new AdjustmentsClipboardGroupOfEntries(LensLccLightFalloffGroupProperty,
                new AdjustmentsClipboardSimpleLensEntry<bool>("LensLccLightFalloff"),
                new AdjustmentsClipboardSimpleLensEntry<float>("LensLccLightFalloffAmount")
                ) { FeatureEnabled = hasFeatureLenses });
            entries.Add(new AdjustmentsClipboardSimpleLensEntry<bool>("LensLccDustRemovalEnabled") { FeatureEnabled = hasFeatureLenses });
            entries.Add(new AdjustmentsClipboardChromaticAberration() { FeatureEnabled = hasFeatureLensEquipment });
            entries.Add(new AdjustmentsClipboardPurpleFringing() { FeatureEnabled = hasFeatureLensEquipment });
            entries.Add(new AdjustmentsClipboardLensGeometricAberration() { FeatureEnabled = hasFeatureLensEquipment });
            entries.Add(new AdjustmentsClipboardSimpleEntry<CanvasClip>("AllowDistortedCorners") { FeatureEnabled = hasFeatureLensEquipment });
            // Diffraction correction and AllowCropOutsideOfImage are ungated, although they sit
            // among gated lens entries.
            entries.Add(new AdjustmentsClipboardSimpleEntry<bool>("LensDiffractionCorrectionEnabled"));
            entries.Add(new AdjustmentsClipboardLensRadialBlur() { FeatureEnabled = hasFeatureLensEquipment });
            entries.Add(new AdjustmentsClipboardLensLightFallOff() { FeatureEnabled = hasFeatureLensEquipment });
            entries.Add(new AdjustmentsClipboardLensVignetting() { FeatureEnabled = hasFeatureLensEquipment });
            entries.Add(new AdjustmentsClipboardSimpleEntry<bool>("AllowCropOutsideOfImage"));
            entries.Add(new AdjustmentsClipboardCropEntry());
            entries.Add(new AdjustmentsClipboardAnnotationsEntry());

            entries.Add(new AdjustmentsClipboardSimpleEntry<string>("Name") { FeatureEnabled = hasFeatureFuLocals });
            // With no masking manager, the ?. passes null to the mask entry.
            entries.Add(new AdjustmentsClipboardLocalAdjustmentsMaskEntry(aiMaskingManager?.AISelectMaskingManager) { FeatureEnabled = hasFeatureFuLocals });
            entries.Add(new AdjustmentsClipboardSimpleEntry<PointF>("LayerSelectPoint") { FeatureEnabled = hasFeatureFuLocals });

            // Named "Style" so that PropertySetToAdjustmentsClipboardEntryList can remove it by
            // that name.
            entries.Add(new AdjustmentsClipboardStyleStackEntry("Style", colorProfileLibrary) { FeatureEnabled = hasFeatureFuMulti });

            entries.Add(new AdjustmentsClipboardSimpleEntry<TechnicalProcessingMethod>("TechnicalProcessingMethod") { FeatureEnabled = hasFeatureFuTechnicalProcessingMethod });
        }

        /// <summary>
        /// Appends the rating, colour tag, keywords and IPTC entries. When the auto-select rules
        /// are ignored, metadata entries skip their own checked-state check.
        /// </summary>
        public static void AddMetadataEntriesToList(ICollection<AdjustmentsClipboardEntry> entries, bool argIgnoreAutoSelectBusinessRules)
        {
            // Every metadata entry gets this same flag; list-valued fields such as Keywords use
            // the list entry type, and single-valued fields use the generic one typed int or
            // string.
            bool doIsCheckedCheck = !argIgnoreAutoSelectBusinessRules;
            entries.Add(new AdjustmentsClipboardMetadataEntry<int>("Rating", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<int>("ColorTagId", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("Keywords", doIsCheckedCheck));

            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContentHeadline", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContentDescription", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcContentSubjectCode", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContentDescriptionWriter", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcCategory", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcSupplementalCategories", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageIntelGenre", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageLocation", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageCityProperty", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageStateProperty", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageCountryCode", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcImageSceneProperty", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageCountry", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusTitle", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusJobID", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusInstructions", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusProvider", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusSource", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusCopyRightNotice", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusUsageTerms", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactAddress", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCreator", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCreatorTitle", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCity", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactState", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactPostCode", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCountry", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactPhones", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactEmail", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactWebSite", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcGettyOriginalFileName", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcGettyParentMEID", doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcGettyPersonality", doIsCheckedCheck));
        }

        /// <summary>
        /// Appends to the destination one new variant per source variant, in the source order,
        /// each starting from all of its source variant's values instead of the defaults.
        /// </summary>
        public static void CopyImageSettingsAndVariantSettingsCompletely(ICoreImage argSource, ICoreImage argDestination, bool argDisableDefaultLensCorrection, Dictionary<string, float> argCropAspectRatios)
        {
            // ToArray takes a snapshot of the source variants, so if source and destination are
            // the same image the loop covers only the variants that existed at the start.
            foreach (ICoreVariant sourceVariant in argSource.CoreVariants.ToArray())
            {
                // The callback replaces the new variant's defaults with all of sourceVariant's
                // values; the lens and crop arguments pass straight through to CreateCoreVariant.
                argDestination.CreateCoreVariant(sourceVariant.ProcessingEngine, (newVariant, defaults) => defaults.SetValues(sourceVariant.GetValues()), argDisableDefaultLensCorrection, argCropAspectRatios);
            }
        }
    }
}
