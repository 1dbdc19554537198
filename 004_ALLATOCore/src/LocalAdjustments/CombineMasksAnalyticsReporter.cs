/*
 * Sends combine-mask analytics events through an IUserAnalyticsMonitor, one event for each
 * combined submask. Three public entry points start from different inputs: a blend mode with a
 * Submask, a native mask handle, or a style's descriptors. Each entry point turns its input into a
 * short type string and passes it to ReportValue together with the blend mode. ReportValue picks
 * the feature key from the blend mode, and TrackFeatureAction forwards the key and the string to
 * the monitor. The monitor is the only state the class keeps, so calls may come in any order.
 */
using ImgCore;
using ALLATO.Framework.UserAnalytics;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.LocalAdjustments.Wrapper.Interfaces;
using ALLATO.Core.StylesSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.LocalAdjustments
{
    /// <summary>
    /// Analytics reporter for Combine Masks features.
    /// </summary>
    public class CombineMasksAnalyticsReporter
    {        
        /// <summary>
        /// Every tracked event leaves through this monitor.
        /// </summary>
        private readonly IUserAnalyticsMonitor m_userAnalyticsMonitor;
        /// <summary>
        /// The prefix is joined with one of the three blend keys below to form the feature name;
        /// for example, the prefix plus c_addKey gives "Feature|CombineMasks|Add".
        /// </summary>
        private const string c_combineMasksFeatureKeyPrefix = "Feature|CombineMasks|";
        private const string c_addKey = "Add";
        private const string c_subtractKey = "Subtract";
        private const string c_intersectKey = "Intersect";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="argUserAnalyticsMonitor">Analytics monitor</param>
        public CombineMasksAnalyticsReporter(IUserAnalyticsMonitor argUserAnalyticsMonitor)
        {
            m_userAnalyticsMonitor = argUserAnalyticsMonitor;
        }

        /// <summary>
        /// Tracks a combined mask from its blend and its submask type.
        /// </summary>
        /// <param name="argBlendMode">Blend Mode</param>
        /// <param name="argSubmaskType">Submask Type</param>
        public void TrackMasksCombination(IC_CompositeMaskBlendMode argBlendMode, Submask argSubmaskType)
        {
            // Submask values outside the eight handled cases become "Unknown" instead of failing.
            string submaskValue = GetSubmaskValue(argSubmaskType);
            ReportValue(argBlendMode, submaskValue);
        }

        /// <summary>
        /// Tracks a combined mask from its handle.
        /// Use when combined mask is returned internally and not directly by the tool.
        /// </summary>
        /// <param name="argMaskHandle">Mask Handle</param>
        public void TrackMasksCombinationFromHandle(LocalAdjustmentsMaskHandle argMaskHandle)
        {
            LocalAdjustmentsMask.GeneratedMaskContentsType generatedMaskContentsType;
            // Only the Subject, Background and Skin results of this metadata lookup choose the
            // key; any other value lets the native mask type decide.
            LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argMaskHandle, "MaskGenerator", out generatedMaskContentsType);
            // The type is nullable, and a null type falls through to the Brush case in the key
            // mapping.
            IC_MaskType? icMaskType = argMaskHandle.GetImageCoreMaskType();

            var key = GetKeyFromGeneratedMaskContentAndMaskType(generatedMaskContentsType, icMaskType);

            IC_MaskCompositionParameters maskCompositionParams;
            // The blend mode is read from the handle's native composition parameters, not taken
            // from a caller argument.
            ImgCoreDll.IC_MaskCompositionGet(argMaskHandle, out maskCompositionParams);
            ReportValue(maskCompositionParams.BlendMode, key);
        }

        /// <summary>
        /// Tracks a combined mask from a Style
        /// </summary>
        /// <param name="argStyle">Style</param>
        /// <param name="argVariantCount">Number of variants the style is applied to</param>
        public void TrackMasksCombinationFromStyle(IStyle argStyle, int argVariantCount)
        {
            // The whole style is reported once per variant, so a zero or negative count reports
            // nothing and a count of 3 sends every event three times.
            for (int variantIndex = 0; variantIndex < argVariantCount; variantIndex++)
            {
                foreach (var descriptor in argStyle.LocalAdjDescriptors)
                {
                    // A descriptor with fewer than two core masks has nothing combined, so it
                    // sends no event.
                    if (descriptor.CoreMaskDescriptors.Count >= 2)
                    {
                        // The first core mask is skipped, and each later one is reported with its
                        // own blend mode; three core masks with two variants give 2 × 2 = 4
                        // events.
                        foreach (var coreMaskDescriptor in descriptor.CoreMaskDescriptors.Skip(1))
                        {
                            var key = GetMaskTypeValue(coreMaskDescriptor.MaskType);
                            ReportValue(coreMaskDescriptor.BlendMode, key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the blend mode to a feature key; a blend mode other than Union, Subtract or
        /// Intersect matches no case and sends nothing.
        /// </summary>
        private void ReportValue(IC_CompositeMaskBlendMode argBlendMode, string argValue)
        {
            switch (argBlendMode)
            {
                case IC_CompositeMaskBlendMode.Union:
                    TrackFeatureAction(c_combineMasksFeatureKeyPrefix + c_addKey, argValue);
                    break;
                case IC_CompositeMaskBlendMode.Subtract:
                    TrackFeatureAction(c_combineMasksFeatureKeyPrefix + c_subtractKey, argValue);
                    break;
                case IC_CompositeMaskBlendMode.Intersect:
                    TrackFeatureAction(c_combineMasksFeatureKeyPrefix + c_intersectKey, argValue);
                    break;
            }
        }

        /// <summary>
        /// Turns a Submask into the value string sent with the event; the other two mappings reuse
        /// the same strings, so all three entry points report comparable values.
        /// </summary>
        private string GetSubmaskValue(Submask argSubmask)
        {
            string value;
            switch (argSubmask)
            {
                case Submask.Subject:                    
                    value = "Subject";
                    break;
                case Submask.Background:
                    value = "Background";
                    break;
                case Submask.People:
                    value = "People";
                    break;
                case Submask.AISelect:
                    value = "AISelect";
                    break;
                case Submask.Brush:
                    value = "Brush";
                    break;
                case Submask.LinearGradient:
                    value = "LinearGradient";
                    break;
                case Submask.RadialGradient:
                    value = "RadialGradient";
                    break;
                case Submask.Luma:
                    value = "Luma";
                    break;
                default:
                    value = "Unknown";
                    break;
            }
            return value;
        }

        /// <summary>
        /// Produces the value strings for a style's MaskType and keeps them equal to the Submask
        /// strings, so style events and tool events share the same values.
        /// </summary>
        private string GetMaskTypeValue(MaskType argMaskType)
        {
            string value;
            switch (argMaskType)
            {
                case MaskType.Subject:
                    value = "Subject";
                    break;
                case MaskType.Background:
                    value = "Background";
                    break;
                case MaskType.People:
                    value = "People";
                    break;
                case MaskType.Brush:
                    value = "Brush";
                    break;
                // Eraser masks are counted under "Brush", so the reports cannot tell the two
                // apart.
                case MaskType.Eraser:
                    value = "Brush";
                    break;
                case MaskType.LinearGradient:
                    value = "LinearGradient";
                    break;
                case MaskType.RadialGradient:
                    value = "RadialGradient";
                    break;
                // LumaGradient is reported as "Luma", the same string that the Submask mapping
                // uses.
                case MaskType.LumaGradient:
                    value = "Luma";
                    break;
                default:
                    value = "Unknown";
                    break;
            }
            return value;
        }

        /// <summary>
        /// Builds the value for a handle, where generated contents decide first and the native mask
        /// type second; for example, generated Skin gives "People" whatever the mask type, while a
        /// non-matching generated value with IC_MaskType.Luma gives "Luma".
        /// </summary>
        private string GetKeyFromGeneratedMaskContentAndMaskType(LocalAdjustmentsMask.GeneratedMaskContentsType argGeneratedMaskContentsType, IC_MaskType? argIC_MaskType)
        {
            Submask submaskType = argGeneratedMaskContentsType switch
            {
                LocalAdjustmentsMask.GeneratedMaskContentsType.Subject => Submask.Subject,
                LocalAdjustmentsMask.GeneratedMaskContentsType.Background => Submask.Background,
                LocalAdjustmentsMask.GeneratedMaskContentsType.Skin => Submask.People,
                _ => argIC_MaskType switch
                {
                    IC_MaskType.LinearGradient => Submask.LinearGradient,
                    IC_MaskType.RadialGradient => Submask.RadialGradient,
                    IC_MaskType.Luma => Submask.Luma,
                    _ => Submask.Brush,
                },
            };

            // Routing through GetSubmaskValue keeps handle events on the same strings as
            // TrackMasksCombination.
            return GetSubmaskValue(submaskType);
        }

        /// <summary>
        /// Every event leaves the class at this single point.
        /// </summary>
        private void TrackFeatureAction(string argFeature, string argValue)
        {
            m_userAnalyticsMonitor.TrackFeature(argFeature, argValue);
        }
    }
}
