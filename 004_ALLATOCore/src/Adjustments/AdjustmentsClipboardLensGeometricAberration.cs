/*
 * Holds the lens geometric aberration amount and replays it into style property sets or a variant.
 * When copied from a property set without a variant, it also holds the curve, scale and type. A
 * variant copy records only the amount and marks it as coming from a variant, so pastes write the
 * amount. A property-set copy writes the amount back only if its key was present, and writes each
 * extra value only when its copied flag is set. Paste and PasteToStyleLayer act only on a variant
 * that has a core image and supports lens correction.
 */
using System.Collections.Generic;
using System.Drawing;
using ALLATO.Core.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    /// <summary>Represents the copying and pasting of a variant's LensGeometricAberration-adjustments</summary>
    public class AdjustmentsClipboardLensGeometricAberration : AdjustmentsClipboardEntry
    {
        /// <summary>
        /// Together these decide whether the amount is pasted: it is written when it came from a
        /// variant, or from a property set that held the key.
        /// </summary>
        private bool copiedFromPropertySet;
        private bool amountDefault;

        private float amount;
        private float scale;
        private SetCropType type;
        private PointF[] m_curve;

        /// <summary>
        /// Set only by a property-set copy made without a variant, each one when its key was
        /// present. Every Copy clears them first, so values from an earlier copy are not pasted
        /// again.
        /// </summary>
        bool m_curveCopied;
        bool m_scaleCopied;
        bool m_typeCopied;

        /// <summary>Constructor</summary>
        public AdjustmentsClipboardLensGeometricAberration() : base(" LensGeometricAberration")
        {
        }

        /// <inherit />
        public override IEnumerable<string> AffectedProperties => new[] { "LensGeometricAberrationAmount" };

        /// <inherit />
        public override void Copy(ICoreVariant argV)
        {
            copiedFromPropertySet = false;
            m_curveCopied = false;
            m_scaleCopied = false;
            m_typeCopied = false;
            amount = argV.LensGeometricAberrationAmount;
            // A variant copy saves only the amount; the curve, scale and type flags are cleared.
            IsDefaultValue = !argV.Settings.Contains("LensGeometricAberrationAmount", false);
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            copiedFromPropertySet = true;
            m_curveCopied = false;
            m_scaleCopied = false;
            m_typeCopied = false;
            amountDefault = DefaultCopy(argPs, "LensGeometricAberrationAmount", out amount);

            // Curve, scale and type are read only when there is no variant. With a variant, their
            // flags stay cleared.
            if (argV == null)
            {
                m_curveCopied = !DefaultCopy(argPs, "LensGeometricAberrationCurve", out m_curve);
                m_scaleCopied = !DefaultCopy(argPs, "LensGeometricAberrationScale", out scale);
                m_typeCopied = !DefaultCopy(argPs, "LensGeometricAberrationType", out type);
            }

            // The entry is default only when nothing was found. For example, a set holding just
            // the scale gives m_scaleCopied true and so IsDefaultValue false.
            IsDefaultValue = (amountDefault && !m_curveCopied && !m_scaleCopied && !m_typeCopied);
        }

        /// <inherit />
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            if (!amountDefault || !copiedFromPropertySet)
            {
                argTargetLayer.SetValue("LensGeometricAberrationAmount", this.amount);
            }
            if (m_curveCopied)
            {
                argTargetLayer.SetValue("LensGeometricAberrationCurve", m_curve);
            }
            if (m_scaleCopied)
            {
                argTargetLayer.SetValue("LensGeometricAberrationScale", this.scale);
            }
            if (m_typeCopied)
            {
                argTargetLayer.SetValue("LensGeometricAberrationType", this.type);
            }
        }

        /// <inherit />
        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // A null variant, one without a core image, or one without lens correction support
            // leaves the layer unchanged.
            if (argReadOnlyVariant != null && argReadOnlyVariant.CoreImage != null && argReadOnlyVariant.IsLensCorrectionSupported)
            {
                this.PasteToStylePropertySet(argTargetLayer, false);
            }
        }

        /// <inherit />
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // Only the amount reaches a variant; the curve, scale and type are written only to
            // property sets.
            if (argV != null && argV.CoreImage != null && argV.IsLensCorrectionSupported)
            {
                if (!amountDefault || !copiedFromPropertySet)
                {
                    argV.LensGeometricAberrationAmount = this.amount;
                }
            }
        }
    }
}
