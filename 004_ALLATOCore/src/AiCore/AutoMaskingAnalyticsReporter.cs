using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.StylesSupport;
using ALLATO.Framework.UserAnalytics;
using GARTARO.ModelCoreWrapper;
using System.Collections.Generic;

namespace ALLATO.Core.AiCore
{
    /// <summary>
    /// AutoMaskingAnalyticsReporter class encapsulates the logic for tracking user analytics related to AI-driven automatic masking features.
    /// We track when a mask of some kind is auto-generated (by the given GenerateMasksType).
    /// We also track clicks/rectangles when performing auto select & auto eraser actions.
    /// </summary>
    public class AutoMaskingAnalyticsReporter
    {
        private readonly IUserAnalyticsMonitor m_userAnalyticsMonitor;

        // constants for CA tracking
        private const string c_aiMaskingFeatureKeyPrefix = "Feature|AIMasking|";
        /// <summary>
        /// The styles, select and eraser prefixes extend the masking prefix, so all keys share the
        /// "Feature|AIMasking|" root.
        /// </summary>
        private const string c_aiStylesFeatureKeyPrefix = "Feature|AIMasking|AIStyles|";
        private const string c_aiSelectFeatureKeyPrefix = "Feature|AIMasking|AISelect|";
        private const string c_aiEraserFeatureKeyPrefix = "Feature|AIMasking|AIEraser|";
        private const string c_aiMaskingClickKey = "Click";
        private const string c_aiMaskingRectangleKey = "Rectangle";
        private const string c_aiMaskingSubjectKey = "Subject";
        private const string c_aiMaskingBackgroundKey = "Background";
        private const string c_aiMaskingSkinKey = "Skin";
        private const string c_aiMaskingSkinFullBodyKey = "|FullBody";
        private const string c_aiMaskingSkinBodyKey = "|Body";
        private const string c_aiMaskingSkinFaceKey = "|Face";
        private const string c_aiMaskingSkinEyebrowsKey = "|Eyebrows";
        private const string c_aiMaskingSkinLipsKey = "|Lips";
        private const string c_aiMaskingSkinHairKey = "|Hair";
        private const string c_aiMaskingSkinIrisAndPupilKey = "|IrisAndPupil";
        private const string c_aiMaskingSkinScleraKey = "|Sclera";
        private const string c_aiMaskingSkinClothesKey = "|Clothes";

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMaskingAnalyticsReporter"/> class.
        /// </summary>
        /// <param name="argUserAnalyticsMonitor">User analytics monitor used to track user actions.</param>
        public AutoMaskingAnalyticsReporter(IUserAnalyticsMonitor argUserAnalyticsMonitor)
        {
            m_userAnalyticsMonitor = argUserAnalyticsMonitor;
        }

        /// <summary>
        /// Tracks the masking action based on the specified mask generation type and variant count.
        /// </summary>
        /// <param name="argMaskGenerationType">The type of mask generation (Subject, Background or Skin).</param>
        /// <param name="argVariantCount">The number of variants generated.</param>
        public void TrackMaskingAction(LocalAdjustmentsMask.GeneratedMaskContentsType argMaskGenerationType, int argVariantCount)
        {
            // Types other than Subject, Background and Skin are ignored and report nothing.
            switch (argMaskGenerationType)
            {
                case LocalAdjustmentsMask.GeneratedMaskContentsType.Subject:
                    TrackFeatureAction(c_aiMaskingFeatureKeyPrefix + c_aiMaskingSubjectKey, argVariantCount);
                    break;
                case LocalAdjustmentsMask.GeneratedMaskContentsType.Background:
                    TrackFeatureAction(c_aiMaskingFeatureKeyPrefix + c_aiMaskingBackgroundKey, argVariantCount);
                    break;
                case LocalAdjustmentsMask.GeneratedMaskContentsType.Skin:
                    TrackFeatureAction(c_aiMaskingFeatureKeyPrefix + c_aiMaskingSkinKey, argVariantCount);
                    break;
            }
        }

        /// <summary>
        /// Tracks the styles action based on the specified style and variant count.
        /// </summary>
        /// <param name="argStyle">The style applied to the Local adjustment.</param>
        /// <param name="argVariantCount">The number of variants generated.</param>
        public void TrackStylesAction(IStyle argStyle, int argVariantCount)
        {
            // Totals are accumulated across every local adjustment of the style so that each
            // feature key is sent once per call rather than once per descriptor.
            int numSubjects = 0;
            int numBackgrounds = 0;
            int numSkins = 0;
            Dictionary<LocalAdjustmentsMask.SkinMaskType, int> numSkinOptions = new Dictionary<LocalAdjustmentsMask.SkinMaskType, int>();
            foreach (var localAdjDescriptor in argStyle.LocalAdjDescriptors)
            {
                foreach (var maskDescriptor in localAdjDescriptor.CoreMaskDescriptors)
                {
                    switch (maskDescriptor.MaskType)
                    {
                        case MaskType.Subject:
                            // Each descriptor adds the full variant count, so a style with two
                            // Subject descriptors and argVariantCount 4 reports Subject as 8.
                            numSubjects += argVariantCount;
                            break;
                        case MaskType.Background:
                            numBackgrounds += argVariantCount;
                            break;
                        case MaskType.Skin:
                            if (maskDescriptor.SkinOptions != null)
                            {
                                // Counted only when SkinOptions is present; a Skin descriptor with
                                // null SkinOptions adds nothing to the Skin total or to any
                                // skin-area key.
                                numSkins += argVariantCount; // non-zero skin options indicate a skin mask
                                var newSkinOptions = SkinMaskOptions.McSkinOptionsToSkinMaskType(maskDescriptor.SkinOptions);
                                // The indexer throws on a missing key, so the entry is seeded with
                                // zero before it is incremented.
                                if (!numSkinOptions.ContainsKey(newSkinOptions))
                                {
                                    numSkinOptions[newSkinOptions] = 0;
                                }
                                numSkinOptions[newSkinOptions] += argVariantCount;
                            }
                            break;
                        // Other mask types are not counted for styles.
                        default:
                            break;
                    }
                }
            }
            // All three totals are always sent, even when zero, so a style without Subject,
            // Background or Skin masks still reports three zero-valued features.
            TrackFeatureAction(c_aiStylesFeatureKeyPrefix + c_aiMaskingSubjectKey, numSubjects);
            TrackFeatureAction(c_aiStylesFeatureKeyPrefix + c_aiMaskingBackgroundKey, numBackgrounds);
            TrackFeatureAction(c_aiStylesFeatureKeyPrefix + c_aiMaskingSkinKey, numSkins);
            // One report per distinct skin area combination, carrying the summed variant count,
            // e.g. two descriptors with the same combination and argVariantCount 3 report 6 once.
            foreach (var skinOption in numSkinOptions)
            {
                TrackSkinOptions(skinOption.Key, true /* isStyle */, skinOption.Value);
            }
        }

        /// <summary>
        /// Tracks the skin options action based on the specified skin options and variant count.
        /// </summary>
        /// <param name="argMcSkinOptions">The skin options.</param>
        /// <param name="argVariantCount">The number of variants generated.</param>
        public void TrackSkinOptions(LocalAdjustmentsMask.SkinMaskType argMcSkinOptions, int argVariantCount)
        {
            // Reports skin areas under the plain AI masking prefix rather than the styles prefix.
            TrackSkinOptions(argMcSkinOptions, false, argVariantCount);
        }

        /// <summary>
        /// Tracks a click action.
        /// </summary>
        /// <param name="argEraser">I the click is for the eraser mask (true) or the select mask (false).</param>
        public void TrackClickAction(bool argEraser)
        {
            // Each call reports a single action, so the value is always 1.
            TrackFeatureAction(argEraser ? c_aiEraserFeatureKeyPrefix + c_aiMaskingClickKey :
                                           c_aiSelectFeatureKeyPrefix + c_aiMaskingClickKey, 1);
        }

        /// <summary>
        /// Tracks a rectangle masking action.
        /// </summary>
        /// <param name="argEraser">I the click is for the eraser mask (true) or the select mask (false).</param>
        public void TrackRectangleAction(bool argEraser)
        {
            // Each call reports a single action, so the value is always 1.
            TrackFeatureAction(argEraser ? c_aiEraserFeatureKeyPrefix + c_aiMaskingRectangleKey :
                                           c_aiSelectFeatureKeyPrefix + c_aiMaskingRectangleKey, 1);
        }

        private void TrackFeatureAction(string argFeature, int argValue)
        {
            m_userAnalyticsMonitor.TrackFeature(argFeature, argValue);
        }

        /// <summary>
        /// Builds the full feature key for one skin area and sends it with the given count.
        /// </summary>
        private void TrackSkinOption(string argSkinOption, bool argIsStyle, int argValue)
        {
            string skinOptionsFeature = string.Empty;
            if (argIsStyle)
            {
                // Keys nest under the skin key, e.g. "Feature|AIMasking|AIStyles|Skin|Lips" for
                // styles and "Feature|AIMasking|Skin|Lips" otherwise; the area constants already
                // carry the leading separator.
                skinOptionsFeature = c_aiStylesFeatureKeyPrefix + c_aiMaskingSkinKey + argSkinOption;
            }
            else
            {
                skinOptionsFeature = c_aiMaskingFeatureKeyPrefix + c_aiMaskingSkinKey + argSkinOption;
            }
            m_userAnalyticsMonitor.TrackFeature(skinOptionsFeature, argValue);
        }

        /// <summary>
        /// Splits a skin mask selection into one feature report per selected area, under the styles
        /// or plain masking prefix depending on argIsStyle.
        /// </summary>
        private void TrackSkinOptions(LocalAdjustmentsMask.SkinMaskType argMcSkinOptions, bool argIsStyle, int argVariantCount)
        {
            // Face and Body together are reported once as FullBody, not as separate Face and Body
            // entries. The remaining areas are independent checks, so one mask can report several
            // keys, e.g. Face plus Lips plus Hair gives three TrackFeature calls with the same
            // value.
            if (argMcSkinOptions.Face && argMcSkinOptions.Body)
            {
                TrackSkinOption(c_aiMaskingSkinFullBodyKey, argIsStyle, argVariantCount);
            }
            else if (argMcSkinOptions.Face)
            {
                TrackSkinOption(c_aiMaskingSkinFaceKey, argIsStyle, argVariantCount);
            }
            else if (argMcSkinOptions.Body)
            {
                TrackSkinOption(c_aiMaskingSkinBodyKey, argIsStyle, argVariantCount);
            }
            if (argMcSkinOptions.Eyebrows)
            {
                TrackSkinOption(c_aiMaskingSkinEyebrowsKey, argIsStyle, argVariantCount);
            }
            if (argMcSkinOptions.Lips)
            {
                TrackSkinOption(c_aiMaskingSkinLipsKey, argIsStyle, argVariantCount);
            }
            if (argMcSkinOptions.Hair)
            {
                TrackSkinOption(c_aiMaskingSkinHairKey, argIsStyle, argVariantCount);
            }
            if (argMcSkinOptions.IrisAndPupil)
            {
                TrackSkinOption(c_aiMaskingSkinIrisAndPupilKey, argIsStyle, argVariantCount);
            }
            if (argMcSkinOptions.Sclera)
            {
                TrackSkinOption(c_aiMaskingSkinScleraKey, argIsStyle, argVariantCount);
            }
            if (argMcSkinOptions.Clothes)
            {
                TrackSkinOption(c_aiMaskingSkinClothesKey, argIsStyle, argVariantCount);
            }
        }
    }
}
