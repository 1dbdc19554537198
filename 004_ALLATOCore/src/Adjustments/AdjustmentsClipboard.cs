using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ALLATO.Common;
using ALLATO.Common.OpenCore;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.Adjustments.Entries;
using ALLATO.Core.Dehaze;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using ImgCore;

namespace ALLATO.Core.Adjustments
{
    /// <summary>
    /// Builds the lists of clipboard entries that copy adjustments and metadata between variants,
    /// layers and styles, and copies a whole image's variants onto another image.
    /// </summary>
    public static class AdjustmentsClipboard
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

        /// <summary>
        /// Names of the entries that stand for a group of properties rather than one property.
        /// </summary>
        public static class AdjustmentClipboardProperties
        {
            public const string BWColorSensitivity = "BWColors";
            public const string BWSplitTones = "BWMidtones";
            public const string Clarity = "ClarityAmountMethod";
            public const string LensLccLightFalloffGroup = "LensLccLightFalloffGroup";
            public const string FilmGrain = "FilmGrainEntries";
            public const string SpotTypeSpot = "SpotTypeSpot";
            public const string SpotTypeDust = "SpotTypeDust";
            public const string SpotTypeBlack = "SpotTypeBlack";
            public const string SpotTypeClone = "SpotTypeClone";
            public const string Style = "Style";
            public const string CropWarpRotationAngle = "RotationAdjustment";
        }

        private static readonly string[] s_bwColorSensitivityProperties = { "BwBlue", "BwYellow", "BwCyan", "BwGreen", "BwRed", "BwMagenta" };

        private static readonly string[] s_bwSplitTonesProperties = { "BwLightHue", "BwLightSaturation", "BwDarkHue", "BwDarkSaturation" };

        private static readonly string[] s_metadataProperties =
        {
            "IptcContentHeadline", "IptcContentDescription", "IptcContentDescriptionWriter", "IptcCategory",
            "IptcImageIntelGenre", "IptcImageLocation", "IptcImageCityProperty", "IptcImageStateProperty",
            "IptcImageCountryCode", "IptcImageCountry", "IptcStatusTitle", "IptcStatusJobID", "IptcStatusInstructions",
            "IptcStatusProvider", "IptcStatusSource", "IptcStatusCopyRightNotice", "IptcStatusUsageTerms",
            "IptcContactAddress", "IptcContactCreator", "IptcContactCreatorTitle", "IptcContactCity", "IptcContactState",
            "IptcContactPostCode", "IptcContactCountry", "IptcContactPhones", "IptcContactEmail", "IptcContactWebSite",
            "IptcGettyOriginalFileName", "IptcGettyParentMEID"
        };

        private static readonly string[] s_listMetadataProperties =
        {
            "Keywords", "IptcContentSubjectCode", "IptcSupplementalCategories", "IptcImageSceneProperty", "IptcGettyPersonality"
        };

        /// <summary>
        /// Builds entries from a settings set alone. Entries that touch no key set in the set are
        /// dropped, and the rest start checked only when they differ from the default. With
        /// doNotCopyZeroValues, the entries holding default values are also made inactive so a
        /// paste leaves them out.
        /// </summary>
        public static AdjustmentsClipboardEntryList PropertySetToAdjustmentsClipboardEntryList(IReadOnlyPropertySet argPropertySet,
                                                                                             CoProcessingEngine argEngine,
                                                                                             bool doNotCopyZeroValues,
                                                                                             bool argPreventLocalFilesManipulation,
                                                                                             bool doUndoRedoForRetouchingAsWell,
                                                                                             bool isStyle,
                                                                                             IColorProfileLibrary argColorProfileLibrary,
                                                                                             MaskRegenerationManagers argAiMaskingManager = null,
                                                                                             bool argIncludeBrushSettings = false)
        {
            var entries = new AdjustmentsClipboardEntryList(argEngine);
            MakeListOfClipboardEntries(entries, false, argPreventLocalFilesManipulation, doUndoRedoForRetouchingAsWell, argColorProfileLibrary,
                                       new NoopDehazeAutoPropertiesCalculator(), argAiMaskingManager, isStyle, argIncludeBrushSettings);
            // A plain settings set has no style stack to copy.
            entries.Remove(AdjustmentClipboardProperties.Style);

            var setKeys = argPropertySet.GetSetKeys();
            // ToArray takes a snapshot so entries can be removed while the loop runs. An entry
            // stays if any one of its affected keys is set.
            foreach (AdjustmentsClipboardEntry entry in entries.Where(e => !e.AffectedProperties.Intersect(setKeys).Any()).ToArray())
            {
                entries.Remove(entry);
            }

            foreach (AdjustmentsClipboardEntry entry in entries)
            {
                // No variant is passed, so each entry reads only from the set.
                entry.Copy(null, argPropertySet);
                entry.IsChecked = !entry.IsDefaultValue;
                if (doNotCopyZeroValues && entry.IsDefaultValue)
                {
                    entry.IsActive = false;
                }
            }

            return entries;
        }

        /// <summary>
        /// Appends every known entry in a fixed order. Entries are only added, so a list passed in
        /// twice ends up holding duplicates.
        /// </summary>
        public static void MakeListOfClipboardEntries(AdjustmentsClipboardEntryList argEntries,
                                                      bool argIgnoreAutoSelectBusinessRules,
                                                      bool argPreventLocalFilesManipulation,
                                                      bool argDoUndoRedoForRetouchingAsWell,
                                                      IColorProfileLibrary argColorProfileLibrary,
                                                      IDehazeAutoPropertiesCalculator argDehazeAutoCalculator,
                                                      MaskRegenerationManagers argAiMaskingManager,
                                                      bool argIsStyle,
                                                      bool argIncludeBrushSettings)
        {
            argEntries.Add(new AdjustmentsClipboardColorProfileEntry());
            argEntries.Add(new AdjustmentsClipboardFilmCurveEntry(argColorProfileLibrary));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("Exposure"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("Contrast"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("Brightness"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("Saturation"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("ShadowRecovery"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("HighlightRecovery"));
            argEntries.Add(new AdjustmentsClipboardDehazeAmountEntry(argDehazeAutoCalculator));

            argEntries.Add(new AdjustmentsClipboardGroupOfEntries(AdjustmentClipboardProperties.BWColorSensitivity,
                s_bwColorSensitivityProperties.Select(p => (AdjustmentsClipboardEntry)new AdjustmentsClipboardSimpleEntry<float>(p)).ToArray()));
            argEntries.Add(new AdjustmentsClipboardGroupOfEntries(AdjustmentClipboardProperties.BWSplitTones,
                s_bwSplitTonesProperties.Select(p => (AdjustmentsClipboardEntry)new AdjustmentsClipboardSimpleEntry<float>(p)).ToArray()));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<bool>("BwEnabled"));

            argEntries.Add(new AdjustmentsClipboardCurvesEntry());
            argEntries.Add(new AdjustmentsClipboardWhiteBalanceEntry());
            argEntries.Add(new AdjustmentsClipboardColorBalanceEntry());

            argEntries.Add(new AdjustmentsClipboardSimpleEntry<CanvasFlip>("Flip"));
            argEntries.Add(new AdjustmentsClipboardOrientationEntry());
            argEntries.Add(new AdjustmentsClipboardRotationEntry());
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneAmount"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneAspect"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneTiltX"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("KeystoneTiltY"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskAmount"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskRadius"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskThreshold"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("UnsharpMaskHalo"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("NoiseReductionAmount"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("ColorNoiseReductionAmount"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<int>("NoiseDetailsAmount"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<int>("SurfaceSmoothnessAmount"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("CleanNoiseAmount"));
            // The grain values stay or go together.
            argEntries.Add(new AdjustmentsClipboardGroupOfEntries(AdjustmentClipboardProperties.FilmGrain,
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainAmount"),
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainDensity"),
                new AdjustmentsClipboardSimpleEntry<float>("FilmGrainGranularity"),
                new AdjustmentsClipboardSimpleEntry<FilmGrainType>("FilmGrainType")));

            // Styles carry no metadata.
            if (!argIsStyle)
            {
                AddMetadataEntriesToList(argEntries, argIgnoreAutoSelectBusinessRules);
            }

            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("MoireAmount"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<int>("MoirePattern"));
            // Only light-spot removal follows the auto-select rule; black, clone and dust spots are
            // never forced unchecked.
            argEntries.Add(new AdjustmentsClipboardSpotRemovalEntry(AdjustmentClipboardProperties.SpotTypeBlack, IC_SpotRemovalType.spotRemovalBlack, false));
            argEntries.Add(new AdjustmentsClipboardSpotRemovalEntry(AdjustmentClipboardProperties.SpotTypeClone, IC_SpotRemovalType.spotRemovalClone, false));
            argEntries.Add(new AdjustmentsClipboardSpotRemovalEntry(AdjustmentClipboardProperties.SpotTypeDust, IC_SpotRemovalType.spotRemovalDust, false));
            argEntries.Add(new AdjustmentsClipboardSpotRemovalEntry(AdjustmentClipboardProperties.SpotTypeSpot, IC_SpotRemovalType.spotRemovalSpot, !argIgnoreAutoSelectBusinessRules));
            // The clarity amount never moves without its method.
            argEntries.Add(new AdjustmentsClipboardGroupOfEntries(AdjustmentClipboardProperties.Clarity,
                new AdjustmentsClipboardSimpleEntry<float>("Clarity"),
                new AdjustmentsClipboardSimpleEntry<ClarityMethod>("ClarityMethod")));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<float>("ClarityStructure"));

            argEntries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("BasicColorCorrection"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("AdvancedColorCorrections"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<ColorCorrectionList>("SkinColorCorrections"));

            argEntries.Add(new AdjustmentsClipboardLensProfile());
            // A copy that must not touch files on disk leaves the LCC side car behind.
            if (!argPreventLocalFilesManipulation)
            {
                argEntries.Add(new AdjustmentsClipboardLCC());
            }
            argEntries.Add(new AdjustmentsClipboardSimpleLensEntry<bool>("LensColorCast"));
            argEntries.Add(new AdjustmentsClipboardGroupOfEntries(AdjustmentClipboardProperties.LensLccLightFalloffGroup,
                new AdjustmentsClipboardSimpleLensEntry<bool>("LensLccLightFalloff"),
                new AdjustmentsClipboardSimpleLensEntry<float>("LensLccLightFalloffAmount")));
            argEntries.Add(new AdjustmentsClipboardSimpleLensEntry<bool>("LensLccDustRemovalEnabled"));
            argEntries.Add(new AdjustmentsClipboardChromaticAberration());
            argEntries.Add(new AdjustmentsClipboardPurpleFringing());
            argEntries.Add(new AdjustmentsClipboardLensGeometricAberration());
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<CanvasClip>("AllowDistortedCorners"));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<bool>("LensDiffractionCorrectionEnabled"));
            argEntries.Add(new AdjustmentsClipboardLensRadialBlur());
            argEntries.Add(new AdjustmentsClipboardLensLightFallOff());
            argEntries.Add(new AdjustmentsClipboardLensVignetting());
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<bool>("AllowCropOutsideOfImage"));
            argEntries.Add(new AdjustmentsClipboardCropEntry());
            argEntries.Add(new AdjustmentsClipboardAnnotationsEntry());

            // Entries of a local adjustment layer's own property set.
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<string>("Name"));
            argEntries.Add(new AdjustmentsClipboardLocalAdjustmentsMaskEntry(argAiMaskingManager?.AISelectMaskingManager));
            argEntries.Add(new AdjustmentsClipboardSimpleEntry<PointF>("LayerSelectPoint"));

            // PropertySetToAdjustmentsClipboardEntryList looks this entry up by name and removes
            // it, so the name must stay "Style".
            argEntries.Add(new AdjustmentsClipboardStyleStackEntry(AdjustmentClipboardProperties.Style, argColorProfileLibrary));

            argEntries.Add(new AdjustmentsClipboardSimpleEntry<TechnicalProcessingMethod>("TechnicalProcessingMethod"));
        }

        /// <summary>
        /// Appends the rating, colour tag, keywords and IPTC entries. When the auto-select rules
        /// are ignored, none of them is forced unchecked.
        /// </summary>
        public static void AddMetadataEntriesToList(ICollection<AdjustmentsClipboardEntry> argEntries, bool argIgnoreAutoSelectBusinessRules)
        {
            bool forceUnchecked = !argIgnoreAutoSelectBusinessRules;
            argEntries.Add(new AdjustmentsClipboardMetadataEntry<int>("Rating", forceUnchecked));
            argEntries.Add(new AdjustmentsClipboardMetadataEntry<int>("ColorTagId", forceUnchecked));
            foreach (string property in s_listMetadataProperties)
            {
                argEntries.Add(new AdjustmentsClipboardListMetadataEntry(property, forceUnchecked));
            }
            foreach (string property in s_metadataProperties)
            {
                argEntries.Add(new AdjustmentsClipboardMetadataEntry<string>(property, forceUnchecked));
            }
        }

        /// <summary>
        /// Appends to the destination one new variant per source variant, in the source order,
        /// each starting from all of its source variant's values instead of the defaults.
        /// </summary>
        public static void CopyImageSettingsAndVariantSettingsCompletely(ICoreImage argSource,
                                                                         ICoreImage argDestination,
                                                                         bool argDisableDefaultLensCorrection,
                                                                         Dictionary<string, float> argCropAspectRatios)
        {
            foreach (ICoreVariant sourceVariant in argSource.CoreVariants.ToArray())
            {
                argDestination.CreateCoreVariant(sourceVariant.ProcessingEngine,
                                                 (newVariant, defaults) => defaults.SetValues(sourceVariant.GetValues()),
                                                 argDisableDefaultLensCorrection,
                                                 argCropAspectRatios);
            }
        }
    }
}
