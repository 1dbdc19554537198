/*
 * Copies the target shadow and highlight colours as one clipboard entry. Copying from a variant
 * makes a later paste write both colours. Copying from a property set keeps a default flag for
 * each key, and a paste then skips any key that was default there, leaving the target's value
 * unchanged. Without the RGB levels feature, availability uses the same near-zero channel test as
 * the levels entry.
 */
using ALLATO.Common;
using ALLATO.Framework;

namespace ALLATO.Core.Adjustments {
    using System.Collections.Generic;

    public class AdjustmentsClipboardTargetLevelsEntry : AdjustmentsClipboardEntry {
        private ALLATO.Common.ColorXRGB shadow;
        private ALLATO.Common.ColorXRGB highlight;
        /// <summary>
        /// Set by whichever Copy ran last; while it is false the default flags are ignored, so
        /// flags left over from an earlier property-set copy cannot block a paste.
        /// </summary>
        private bool copiedFromPropertySet = false;
        bool sDefault, hDefault;


        private readonly bool hasFeatureRGBLevels;

        public AdjustmentsClipboardTargetLevelsEntry(bool hasFeatureRGBLevels) : base("TargetLevels", true) {
            this.hasFeatureRGBLevels = hasFeatureRGBLevels;
        }

        public override bool FeatureEnabled {
            get {
                if (hasFeatureRGBLevels) {
                    return true;
                }

                return !(AdjustmentsClipboardLevelsEntry.AreSeparateRgbChannelsUsed(shadow) || AdjustmentsClipboardLevelsEntry.AreSeparateRgbChannelsUsed(highlight));
            }
        }

        public override IEnumerable<string> AffectedProperties { get { return new[] { "TargetShadow", "TargetHighlight" }; } }

        public override void Copy(ICoreVariant argV) {
            this.copiedFromPropertySet = false;
            this.shadow = argV.TargetShadow;
            this.highlight = argV.TargetHighlight;
            this.IsDefaultValue = !(argV.Settings.Contains("TargetShadow", false) || argV.Settings.Contains("TargetHighlight", false));
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            this.copiedFromPropertySet = true;
            this.sDefault = DefaultCopy<ColorXRGB>(argPs, "TargetShadow", out shadow);
            this.hDefault = DefaultCopy<ColorXRGB>(argPs, "TargetHighlight", out highlight);
            IsDefaultValue = sDefault && hDefault;
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer) {
            if (!sDefault || !copiedFromPropertySet) {
                argTargetLayer.SetValue<ColorXRGB>("TargetShadow", shadow);
            }

            if (!hDefault || !copiedFromPropertySet) {
                argTargetLayer.SetValue<ColorXRGB>("TargetHighlight", highlight);
            }
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer) {
            PasteToStylePropertySet(argTargetLayer);
        }

        /// <summary>
        /// Example: after copying from a set with TargetShadow set and TargetHighlight at its
        /// default, only TargetShadow is written; after a variant copy both are written.
        /// </summary>
        public override void Paste(ICoreVariant argV) {
            if (!sDefault || !copiedFromPropertySet) {
                argV.TargetShadow = shadow;
            }

            if (!hDefault || !copiedFromPropertySet) {
                argV.TargetHighlight = highlight;
            }
        }
    }
}
