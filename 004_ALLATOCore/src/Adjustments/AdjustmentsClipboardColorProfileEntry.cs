/*
 * Carries a color profile between variants and style layers. Copy captures the profile either from
 * a property set through DefaultCopy or straight from a variant. The paste methods write it back.
 * A null profile stands for the application default, so the variant and style-layer pastes leave
 * the target alone for it. They also refuse an embedded input profile unless the target image is a
 * processed file.
 */
using GARTARO.ModelCoreWrapper;
using ALLATO.Common.ColorProfiles;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardColorProfileEntry : AdjustmentsClipboardEntry
    {
        private McICCProfile m_profile = null;
        public AdjustmentsClipboardColorProfileEntry() : base("ColorProfile") { }

        public override System.Collections.Generic.IEnumerable<string> AffectedProperties
        {
            get
            {
                return new[] { "ColorProfile" };
            }
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            IsDefaultValue = DefaultCopy(argPs, "ColorProfile", out m_profile);
        }

        public override void Copy(ICoreVariant argV)
        {
            m_profile = argV.ColorProfile;
            // The default flag depends only on whether the settings hold an explicit ColorProfile
            // key, so it can be true even when the profile read above is non-null.
            IsDefaultValue = !argV.Settings.Contains("ColorProfile");
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            // Writes the held profile unconditionally, so a null profile is written as null here,
            // unlike the other two paste methods.
            argTargetLayer.SetValue("ColorProfile", m_profile);
        }

        /// <summary>
        /// Unlike Paste, a profile with isLocal set passes the embedded-profile check, and a null
        /// target layer is tolerated.
        /// </summary>
        public override void PasteToStyleLayer(
            ICoreVariant argReadOnlyVariant,
            IPropertySet argTargetLayer,
            AdjustmentsClipboard.PasteOperation argOperation
        ) {
            // Null mprofile means application default profile
            if (m_profile == null)
                return;

            // Embedded profile is valid only for raw or processed files
            if (
                !m_profile.isLocal && ColorProfileLibrary.IsEmbeddedInputProfile(m_profile)
                && argReadOnlyVariant?.CoreImage?.IsProcessedFile != true
            ) return;

            argTargetLayer?.SetValue("ColorProfile", m_profile);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // Null mprofile means application default profile
            if (m_profile == null || argV == null)
                return;

            // Embedded profile is valid only for raw or processed files
            if (
                ColorProfileLibrary.IsEmbeddedInputProfile(m_profile)
             && argV.CoreImage?.IsProcessedFile != true
            ) return;

            argV.ColorProfile = m_profile;
        }
    }
}
