/*
 * Copies shadow, midtone and highlight levels as one clipboard entry and pastes them to variants
 * or style property sets. From a variant, the entry counts as default when none of the three keys
 * is set. From a property set, each key's default flag is kept, and the entry counts as default
 * only when all three are default. Pasting always writes all three values, whatever those flags
 * say.
 */
using ALLATO.Framework;

namespace ALLATO.Core.Adjustments {
    using System.Collections.Generic;
    using ALLATO.Common;

    public class AdjustmentsClipboardLevelsEntry : AdjustmentsClipboardEntry {

        private ALLATO.Common.ColorXRGB m_shadow;
        private ALLATO.Common.ColorXRGB m_highlight;
        private ALLATO.Common.ColorXRGB m_midtone;
        bool m_sDefault, m_hDefault, m_mDefault;

        private readonly bool m_hasFeatureRgbLevels;

        public AdjustmentsClipboardLevelsEntry(bool argHasFeatureRgbLevels) : base("Levels", true) {
            m_hasFeatureRgbLevels = argHasFeatureRgbLevels;
        }

        /// <summary>
        /// Without the RGB levels feature, the entry counts as enabled only while every R, G and B
        /// component of all three colours is within 0.001 of zero. A shadow R of 0.0005 passes and
        /// 0.01 disables the entry, so availability follows the copied values.
        /// </summary>
        public override bool FeatureEnabled {
            get {
                if (m_hasFeatureRgbLevels) {
                    return true;
                }

                return !(AreSeparateRgbChannelsUsed(m_shadow) || AreSeparateRgbChannelsUsed(m_midtone) || AreSeparateRgbChannelsUsed(m_highlight));
            }
        }

        public static bool AreSeparateRgbChannelsUsed(ColorXRGB argColor) {
            return !MathHelper.AlmostEquals(argColor.R, 0, 0.001f) || !MathHelper.AlmostEquals(argColor.G, 0, 0.001f) || !MathHelper.AlmostEquals(argColor.B, 0, 0.001f);
        }

        public override IEnumerable<string> AffectedProperties { get { return new[] { "Shadow", "Midtone", "Highlight" }; } }

        public override void Copy(ICoreVariant argV) {
            m_shadow = argV.Shadow;
            m_midtone = argV.Midtone;
            m_highlight = argV.Highlight;
            IsDefaultValue = !argV.Settings.Contains("Shadow", false) && !argV.Settings.Contains("Midtone", false) && !argV.Settings.Contains("Highlight", false);
        }

        /// <summary>
        /// argV is not read; all three values come from argPs.
        /// </summary>
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            m_sDefault = DefaultCopy<ALLATO.Common.ColorXRGB>(argPs, "Shadow", out m_shadow);
            m_mDefault = DefaultCopy<ALLATO.Common.ColorXRGB>(argPs, "Midtone", out m_midtone);
            m_hDefault = DefaultCopy<ALLATO.Common.ColorXRGB>(argPs, "Highlight", out m_highlight);
            IsDefaultValue = m_sDefault && m_mDefault && m_hDefault;
        }

        /// <summary>
        /// argAddStandAloneStyleData does not change anything here; the three colours are always
        /// written.
        /// </summary>
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
            argTargetLayer.SetValue<ALLATO.Common.ColorXRGB>("Shadow", m_shadow);
            argTargetLayer.SetValue<ALLATO.Common.ColorXRGB>("Midtone", m_midtone);
            argTargetLayer.SetValue<ALLATO.Common.ColorXRGB>("Highlight", m_highlight);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            PasteToStylePropertySet(argTargetLayer, argAddStandAloneStyleData: false);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            argV.Shadow = m_shadow;
            argV.Midtone = m_midtone;
            argV.Highlight = m_highlight;
        }
    }
}
