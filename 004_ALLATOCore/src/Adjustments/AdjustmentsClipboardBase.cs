using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.LCC;
using ALLATO.Framework;
using GARTARO.ImgCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    /// <summary>
    /// Builds the adjustment clipboard list and filters it by licence features and by what a
    /// settings set holds.
    /// </summary>
    public class AdjustmentsClipboardBase : Disposable
    {
        public const string SourceProperty = "Source";
        public const string EntriesProperty = "Entries";

        public const string LevelsProperty = "Levels";
        public const string TargetLevelsProperty = "TargetLevels";
        public const string ChromaticAberrationProperty = "ChromaticAberration";
        /// <summary>
        /// The value begins with a space, so it matches only a key or entry name that has that
        /// leading space too.
        /// </summary>
        public const string LensGeometricAberrationProperty = " LensGeometricAberration";
        public const string LensRadialBlurProperty = "LensRadialBlur";
        public const string LensLightFallOffProperty = "LensLightFallOff";
        public const string LensVignettingProperty = "LensVignetting";
        public const string LensProfileProperty = "LensProfile";
        public const string SpotTypeSpotProperty = "SpotTypeSpot";
        public const string SpotTypeDustProperty = "SpotTypeDust";
        public const string SpotTypeBlackProperty = "SpotTypeBlack";
        public const string SpotTypeCloneProperty = "SpotTypeClone";
        public const string BWColorSensitivityProperty = "BWColors";
        public const string BWSplitTonesProperty = "BWMidtones";
        public const string ClarityProperty = "ClarityAmountMethod";
        public const string LensLccLightFalloffGroupProperty = "LensLccLightFalloffGroup";
        public const string FilmGrainProperty = "FilmGrainEntries";
        public const string ColorBalanceGroupProperty = "ColorBalanceGroup";

        /// <summary>
        /// Six black-and-white colour keys that are copied as one group under
        /// BWColorSensitivityProperty.
        /// </summary>
        private static readonly string[] BWColorSensitivityProperties = new string[] { "BwBlue", "BwYellow", "BwCyan", "BwGreen", "BwRed", "BwMagenta" };
        /// <summary>
        /// Four split-tone keys that are copied as one group under BWSplitTonesProperty.
        /// </summary>
        private static readonly string[] BWSplitTonesProperties = new string[] { "BwLightHue", "BwLightSaturation", "BwDarkHue", "BwDarkSaturation" };

        /// <summary>
        /// Builds entries from a settings set alone. Entries that touch no key set in ps are
        /// dropped, and the rest start checked only when they differ from the default.
        /// </summary>
        public static AdjustmentsClipboardEntryList PropertySetToAdjustmentsClipboardEntryList(IPropertySet ps, CoProcessingEngine engine, bool ignoreRulesAboutSomeEntriesNeverBeingChecked, bool preventLocalFilesManipulation, bool ignoreProgramCapabilities, ColorProfileLibrary colorProfileLibrary, LccManagementBase lccManagementBase, out bool removedAdjustmentsDueToMissingProgramCapabilities)
        {
            AdjustmentsClipboardEntryList entries = new AdjustmentsClipboardEntryList(engine);
            MakeListOfClipboardEntries(entries, ignoreRulesAboutSomeEntriesNeverBeingChecked, preventLocalFilesManipulation, ignoreProgramCapabilities, colorProfileLibrary, lccManagementBase);
            // Style is removed before filtering because a plain settings set has no style stack to
            // copy.
            entries.Remove("Style");
            var setKeys = ps.GetSetKeys();
            // ToArray takes a snapshot so entries can be removed while the loop runs. An entry
            // stays if any one of its affected keys is set.
            foreach (AdjustmentsClipboardEntry localEntry in entries.Where(e => !e.AffectedProperties.Intersect(setKeys).Any()).ToArray())
            {
                entries.Remove(localEntry);
            }
            foreach (AdjustmentsClipboardEntry localEntry in entries)
            {
                // No variant is passed, so each entry must read only from ps. The clarity entry
                // copies ClarityMethod from the variant only when one is given.
                localEntry.Copy(null, ps);
                localEntry.IsChecked = !localEntry.IsDefaultValue;
            }
            // This runs after Copy because FeatureEnabled for levels and target levels depends on
            // the copied colours.
            removedAdjustmentsDueToMissingProgramCapabilities = RemoveDisabledFeatures(entries);
            return entries;
        }

        /// <summary>
        /// Removes entries whose feature is off. It returns true only when a removed entry held a
        /// non-default value, and the light-falloff group never counts toward that.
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
                // The light-falloff group is removed silently and is never reported as a lost
                // setting.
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

        private static bool HasFeature(Feature feature, bool ignoreProgramCapabilities)
        {
            // With ignoreProgramCapabilities every feature counts as present, so every entry is
            // built enabled.
            return ignoreProgramCapabilities || Caps.Has(feature);
        }

        /// <summary>
        /// Appends every known entry in a fixed order, with each one enabled only if its feature is
        /// licensed. Entries are only added, so a list passed in twice ends up holding duplicates.
        /// </summary>
        public static void MakeListOfClipboardEntries(AdjustmentsClipboardEntryList entries, bool argIgnoreAutoSelectBusinessRules, bool preventLocalFilesManipulation, bool ignoreProgramCapabilities, ColorProfileLibrary colorProfileLibrary, LccManagementBase lccManagementBase)
        {
            var hasFeatureRgbLevels = HasFeature(Feature.FuTone, ignoreProgramCapabilities);
            var hasFeatureColorBalance = HasFeature(Feature.DpWhiteBalance, ignoreProgramCapabilities);
            var hasFeatureBWColors = HasFeature(Feature.FuColorSensitivity, ignoreProgramCapabilities);
            var hasFeatureBWMixer = HasFeature(Feature.FuBWMixer, ignoreProgramCapabilities);
            var hasFeatureFuGeometry = HasFeature(Feature.FuGeometry, ignoreProgramCapabilities);
            var hasFeatureMoire = HasFeature(Feature.DpMoireSuppression, ignoreProgramCapabilities);
            var hasFeatureFuSpotRemoval = HasFeature(Feature.FuSpotRemoval, ignoreProgramCapabilities);
            var hasFeatureFuClarity = HasFeature(Feature.FuClarity, ignoreProgramCapabilities);
            var hasFeatureFuColorCorrection = HasFeature(Feature.FuColorCorrection, ignoreProgramCapabilities);
            var hasFeatureFuPersonalitiesMc = HasFeature(Feature.FuPersonalitiesMc, ignoreProgramCapabilities);
            var hasFeatureLensEquipment = HasFeature(Feature.LensEquipment, ignoreProgramCapabilities);
            var hasFeatureLenses = HasFeature(Feature.Lenses, ignoreProgramCapabilities);
            var hasFeatureFuLocals = HasFeature(Feature.FuLocals, ignoreProgramCapabilities);
            var hasFeatureFuMulti = HasFeature(Feature.FuMulti, ignoreProgramCapabilities);
            var hasFeatureFuTechnicalProcessingMethod = HasFeature(Feature.FuTechnicalProcessingMethod, ignoreProgramCapabilities);
            var hasFeatureFuGrain = HasFeature(Feature.FuGrain, ignoreProgramCapabilities);
            // Entries passed true stay available whatever the licence.
            entries.Add(new AdjustmentsClipboardColorProfileEntry(true));
            entries.Add(new AdjustmentsClipboardFilmCurveEntry(true, colorProfileLibrary));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Exposure", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Contrast", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Brightness", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("Saturation", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("ShadowRecovery", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("HighlightRecovery", true));

            entries.Add(new AdjustmentsClipboardGroupOfEntries(BWColorSensitivityProperty, hasFeatureBWColors, BWColorSensitivityProperties.Select(p => new AdjustmentsClipboardSimpleEntry<float>(p, true)).ToArray()));
            entries.Add(new AdjustmentsClipboardGroupOfEntries(BWSplitTonesProperty, hasFeatureBWMixer, BWSplitTonesProperties.Select(p => new AdjustmentsClipboardSimpleEntry<float>(p, true)).ToArray()));
            entries.Add(new AdjustmentsClipboardSimpleEntry<bool>("BwEnabled", true));


            entries.Add(new AdjustmentsClipboardLevelsEntry(hasFeatureRgbLevels));
            entries.Add(new AdjustmentsClipboardTargetLevelsEntry(hasFeatureRgbLevels));
            entries.Add(new AdjustmentsClipboardCurvesEntry(hasFeatureRgbLevels));
            entries.Add(new AdjustmentsClipboardWhiteBalanceEntry(true));

            entries.Add(new AdjustmentsClipboardColorBalanceEntry(hasFeatureColorBalance));

            entries.Add(new AdjustmentsClipboardSimpleEntry<CanvasFlip>("Flip", true));
            entries.Add(new AdjustmentsClipboardOrientationEntry(true));
            entries.Add(new AdjustmentsClipboardRotationEntry(true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneAmount", hasFeatureFuGeometry));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneAspect", hasFeatureFuGeometry));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneTiltX", hasFeatureFuGeometry));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneTiltY", hasFeatureFuGeometry));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskAmount", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskRadius", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskThreshold", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskHalo", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("NoiseReductionAmount", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("ColorNoiseReductionAmount", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<int>("NoiseDetailsAmount", true));
            entries.Add(new AdjustmentsClipboardSimpleEntry<int>("SurfaceSmoothnessAmount", true));

            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("CleanNoiseAmount", true));
            // The group and its members share the grain flag, so all four values stay or go
            // together.
            entries.Add(new AdjustmentsClipboardGroupOfEntries(FilmGrainProperty, hasFeatureFuGrain, 
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainAmount", hasFeatureFuGrain),
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainDensity", hasFeatureFuGrain),
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainGranularity", hasFeatureFuGrain),
                new AdjustmentsClipboardSimpleEntry<FilmGrainType>("FilmGrainType", hasFeatureFuGrain)));

            // When the auto-select rules are ignored, metadata entries skip their own
            // checked-state check.
            bool doIsCheckedCheck = !argIgnoreAutoSelectBusinessRules;
            entries.Add(new AdjustmentsClipboardMetadataEntry<int>("Rating", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<int>("ColorTagId", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("Keywords", true, doIsCheckedCheck));

            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContentHeadline", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContentDescription", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcContentSubjectCode", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContentDescriptionWriter", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcCategory", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcSupplementalCategories", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageIntelGenre", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageLocation", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageCityProperty", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageStateProperty", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageCountryCode", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcImageSceneProperty", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcImageCountry", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusTitle", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusJobID", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusInstructions", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusProvider", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusSource", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusCopyRightNotice", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcStatusUsageTerms", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactAddress", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCreator", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCreatorTitle", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCity", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactState", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactPostCode", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactCountry", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactPhones", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactEmail", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcContactWebSite", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcGettyOriginalFileName", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardMetadataEntry<string>("IptcGettyParentMEID", true, doIsCheckedCheck));
            entries.Add(new AdjustmentsClipboardListMetadataEntry("IptcGettyPersonality", true, doIsCheckedCheck));

            entries.Add(new AdjustmentsClipboardSimpleEntry<float>("MoireAmount", hasFeatureMoire));
            entries.Add(new AdjustmentsClipboardSimpleEntry<int>("MoirePattern", hasFeatureMoire));
            // Only light-spot removal follows the auto-select rule. The black, clone and dust
            // types always pass false.
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeBlackProperty, hasFeatureFuSpotRemoval, IC_SpotRemovalType.IC_ADJUSTMENT_BLACKSPOT, false));
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeCloneProperty, hasFeatureFuSpotRemoval, IC_SpotRemovalType.IC_ADJUSTMENT_CLONESPOT, false));
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeDustProperty, hasFeatureFuSpotRemoval, IC_SpotRemovalType.IC_ADJUSTMENT_DUSTSPOT, false));
            entries.Add(new AdjustmentsClipboardSpotRemovalEntry(SpotTypeSpotProperty, hasFeatureFuSpotRemoval, IC_SpotRemovalType.IC_ADJUSTMENT_LIGHTSPOT, doIsCheckedCheck));
            // Clarity and ClarityMethod are grouped so the amount never moves without its method.
            // Structure is outside the group and is gated on its own.
            entries.Add(new AdjustmentsClipboardGroupOfEntries(ClarityProperty, hasFeatureFuClarity,
                new AdjustmentsClipboardClarityEntry<float>("Clarity", true), new AdjustmentsClipboardClarityEntry<ClarityMethod>("ClarityMethod", true)));
            entries.Add(new AdjustmentsClipboardClarityEntry<float>("ClarityStructure", hasFeatureFuClarity));

            entries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("BasicColorCorrection", hasFeatureFuColorCorrection));
            entries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("AdvancedColorCorrections", hasFeatureFuPersonalitiesMc));
            entries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("SkinColorCorrections", hasFeatureFuPersonalitiesMc));

            entries.Add(new AdjustmentsClipboardLensProfile(hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardLCC(hasFeatureLenses));
            entries.Add(new AdjustmentsClipboardSimpleLensEntry<bool>(hasFeatureLenses, "LensColorCast"));
            // The group's own flag and its members' flags are both hasFeatureLenses.
            entries.Add(new AdjustmentsClipboardGroupOfEntries(LensLccLightFalloffGroupProperty, hasFeatureLenses, 
                new AdjustmentsClipboardSimpleLensEntry<bool>(hasFeatureLenses, "LensLccLightFalloff"),
                new AdjustmentsClipboardSimpleLensEntry<float>(hasFeatureLenses, "LensLccLightFalloffAmount")
                ));
            entries.Add(new AdjustmentsClipboardSimpleLensEntry<bool>(hasFeatureLenses, "LensLccDustRemovalEnabled"));
            entries.Add(new AdjustmentsClipboardChromaticAberration(hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardPurpleFringing(hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardLensGeometricAberration(hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardSimpleEntry<CanvasClip>("AllowDistortedCorners", hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardSimpleEntry<bool>("LensDiffractionCorrectionEnabled", true));
            entries.Add(new AdjustmentsClipboardLensRadialBlur(hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardLensLightFallOff(hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardLensVignetting(hasFeatureLensEquipment));
            entries.Add(new AdjustmentsClipboardSimpleEntry<bool>("AllowCropOutsideOfImage", true));
            entries.Add(new AdjustmentsClipboardCropEntry(true));

            entries.Add(new AdjustmentsClipboardLocalAdjustmentsLayerCollection(hasFeatureFuLocals, preventLocalFilesManipulation, colorProfileLibrary, lccManagementBase));
            entries.Add(new AdjustmentsClipboardSimpleEntry<string>("Name", hasFeatureFuLocals));
            entries.Add(new AdjustmentsClipboardLocalAdjustmentsMaskEntry(hasFeatureFuLocals));
            entries.Add(new AdjustmentsClipboardSimpleEntry<PointF>("LayerSelectPoint", hasFeatureFuLocals));

            // PropertySetToAdjustmentsClipboardEntryList looks this entry up by name and removes
            // it, so the name must stay "Style".
            entries.Add(new AdjustmentsClipboardStyleStackEntry("Style", hasFeatureFuMulti, lccManagementBase, colorProfileLibrary));

            entries.Add(new AdjustmentsClipboardClarityEntry<TechnicalProcessingMethod>("TechnicalProcessingMethod", hasFeatureFuTechnicalProcessingMethod));
        }
    }
}
