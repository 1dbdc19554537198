using System;
using System.Collections.Generic;

using ALLATO.Common;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
    /// <summary>
    /// A copy-pasteable entry which stores the chromatic aberration
    /// correction controls.
    /// </summary>
    public class AdjustmentsClipboardChromaticAberration : AdjustmentsClipboardEntry
    {
        /// <summary>
        /// Initializes a new instance of the AdjustmentsClipboardChromaticAberration class.
        /// </summary>
        public AdjustmentsClipboardChromaticAberration()
            : base("ChromaticAberration")
        {
        }

        public override IEnumerable<string> AffectedProperties => new[] {
            PropertyNames.ChromaticAberrationCustomName,
            PropertyNames.ChromaticAberrationCustom,
            PropertyNames.ChromaticAberrationEnabled,
            PropertyNames.ChromaticAberrationLens,
            PropertyNames.ChromaticAberrationOrigin
        };

        /// <summary>
        /// Chooses the paste rule. After a variant copy, origin, enabled and custom values are
        /// always written. After a set copy, each is written only when its default flag is false.
        /// </summary>
        private bool copiedFromPropertySet;

        private bool customDefault;
        private bool originDefault;
        private bool customNameDefault;
        private bool enabledDefault;

        private ChromaticAberration custom;
        private ChromaticAberrationOrigin origin;

        private ChromaticAberration chromaticAberrationLens;
        private ChromaticAberration chromaticAberrationCustom;

        private string customName;

        private bool enabled;

        /// <summary>
        /// These curves are written only when copying from a set without a variant. Every other
        /// accepted copy clears the flags, so earlier curves are neither counted toward
        /// IsDefaultValue nor pasted.
        /// </summary>
        private bool m_curveBlueRaCopied;
        private bool m_curveBlueShiftCopied;
        private bool m_curveBlueStrengthCopied;
        private bool m_curveRedRaCopied;
        private bool m_curveRedShiftCopied;
        private bool m_curveRedStrengthCopied;

        private System.Drawing.PointF[] m_curveBlueRa;
        private System.Drawing.PointF[] m_curveBlueShift;
        private System.Drawing.PointF[] m_curveBlueStrength;
        private System.Drawing.PointF[] m_curveRedRa;
        private System.Drawing.PointF[] m_curveRedShift;
        private System.Drawing.PointF[] m_curveRedStrength;

        private void ClearCurveCopiedFlags()
        {
            this.m_curveBlueRaCopied = false;
            this.m_curveBlueShiftCopied = false;
            this.m_curveBlueStrengthCopied = false;
            this.m_curveRedRaCopied = false;
            this.m_curveRedShiftCopied = false;
            this.m_curveRedStrengthCopied = false;
        }


        /// <summary>
        /// Copies the chromatic aberration settings from a variant.
        /// </summary>
        /// <param name="argV">The variant.</param>
        public override void Copy(ICoreVariant argV)
        {
            // On an image that cannot take chromatic aberration, the entry is marked default and
            // its stored fields are left as they were.
            if (argV.CoreImage.CanApplyChromaticAberration)
            {
                this.copiedFromPropertySet = false;
                this.ClearCurveCopiedFlags();

                this.customName = argV.ChromaticAberrationCustomName;
                this.custom = argV.ChromaticAberrationCustom;
                this.enabled = argV.ChromaticAberrationEnabled;
                this.origin = argV.ChromaticAberrationOrigin;

                 // The entry is default when none of the four settings are present on the variant.
                 // The lens does not affect this.
                 this.IsDefaultValue = !argV.Settings.Contains(PropertyNames.ChromaticAberrationCustom) &&
                                       !argV.Settings.Contains(PropertyNames.ChromaticAberrationCustomName) &&
                                       !argV.Settings.Contains(PropertyNames.ChromaticAberrationEnabled) &&
                                       !argV.Settings.Contains(PropertyNames.ChromaticAberrationOrigin);

                 argV.TryGetValue(PropertyNames.ChromaticAberrationLens, out this.chromaticAberrationLens);
                 argV.TryGetValue(PropertyNames.ChromaticAberrationCustom, out this.chromaticAberrationCustom);
            }
            else
            {
                this.IsDefaultValue = true;
            }
        }

        /// <summary>
        /// Copies the chromatic aberration settings from a preset.
        /// </summary>
        /// <param name="argV">The variant. Can be null if this is a non-global preset.</param>
        /// <param name="argPs">The property set.</param>
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            // A null variant stands for a non-global set and is always accepted.
            if (argV == null || argV.CoreImage.CanApplyChromaticAberration)
            {
                this.copiedFromPropertySet = true;
                this.ClearCurveCopiedFlags();

                // Each flag stores the DefaultCopy result. A copied curve is the negation of that
                // result.
                this.customDefault = DefaultCopy(argPs, PropertyNames.ChromaticAberrationCustom, out this.custom);
                this.originDefault = DefaultCopy(argPs, PropertyNames.ChromaticAberrationOrigin, out this.origin);
                this.customNameDefault = DefaultCopy(argPs, PropertyNames.ChromaticAberrationCustomName, out this.customName);
                this.enabledDefault = DefaultCopy(argPs, PropertyNames.ChromaticAberrationEnabled, out this.enabled);

                // Only copy the LCF curves if argV is null, as we want to keep the
                // lens curves from the image if we want to change the fringing color.
                if (argV == null)
                {
                    this.m_curveBlueRaCopied = !DefaultCopy(argPs, "LensChromaFringingBlueRaCurve", out this.m_curveBlueRa);
                    this.m_curveBlueShiftCopied = !DefaultCopy(argPs, "LensChromaFringingBlueShiftCurve", out this.m_curveBlueShift);
                    this.m_curveBlueStrengthCopied = !DefaultCopy(argPs, "LensChromaFringingBlueStrengthCurve", out this.m_curveBlueStrength);
                    this.m_curveRedRaCopied = !DefaultCopy(argPs, "LensChromaFringingRedRaCurve", out this.m_curveRedRa);
                    this.m_curveRedShiftCopied = !DefaultCopy(argPs, "LensChromaFringingRedShiftCurve", out this.m_curveRedShift);
                    this.m_curveRedStrengthCopied = !DefaultCopy(argPs, "LensChromaFringingRedStrengthCurve", out this.m_curveRedStrength);
                }

                // The entry is default only when all four flags are set and no curve was copied.
                this.IsDefaultValue = this.customDefault &&
                                      this.originDefault &&
                                      this.customNameDefault &&
                                      this.enabledDefault &&
                                      !this.m_curveBlueRaCopied &&
                                      !this.m_curveBlueShiftCopied &&
                                      !this.m_curveBlueStrengthCopied &&
                                      !this.m_curveRedRaCopied &&
                                      !this.m_curveRedShiftCopied &&
                                      !this.m_curveRedStrengthCopied;


                // Lens and custom values are read here regardless of the default flags, because
                // style pasting always writes them.
                argPs.TryGetValue(PropertyNames.ChromaticAberrationLens, out this.chromaticAberrationLens);
                argPs.TryGetValue(PropertyNames.ChromaticAberrationCustom, out this.chromaticAberrationCustom);
            }
            else
            {
                this.IsDefaultValue = true;
            }
        }

        /// <summary>
        /// Pastes the chromatic aberration settings into a stand-alone
        /// preset.
        /// </summary>
        /// <param name="argTargetLayer">The preset.</param>
        /// <param name="argAddStandAloneStyleData">Defines stand-alone styles specific property set behaviour.</param>
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            // Origin and enabled are written when they are non-default or when the copy came from
            // a variant.
            if (!this.originDefault ||
                 !this.copiedFromPropertySet)
            {
                argTargetLayer.SetValue(PropertyNames.ChromaticAberrationOrigin, this.origin);
            }

            if (!this.enabledDefault ||
                 !this.copiedFromPropertySet)
            {
                argTargetLayer.SetValue(PropertyNames.ChromaticAberrationEnabled, this.enabled);
            }

            if (this.m_curveBlueRaCopied)
            {
                argTargetLayer.SetValue("LensChromaFringingBlueRaCurve", this.m_curveBlueRa);
            }
            if (this.m_curveBlueShiftCopied)
            {
                argTargetLayer.SetValue("LensChromaFringingBlueShiftCurve", this.m_curveBlueShift);
            }
            if (this.m_curveBlueStrengthCopied)
            {
                argTargetLayer.SetValue("LensChromaFringingBlueStrengthCurve", this.m_curveBlueStrength);
            }
            if (this.m_curveRedRaCopied)
            {
                argTargetLayer.SetValue("LensChromaFringingRedRaCurve", this.m_curveRedRa);
            }
            if (this.m_curveRedShiftCopied)
            {
                argTargetLayer.SetValue("LensChromaFringingRedShiftCurve", this.m_curveRedShift);
            }
            if (this.m_curveRedStrengthCopied)
            {
                argTargetLayer.SetValue("LensChromaFringingRedStrengthCurve", this.m_curveRedStrength);
            }

            // Custom name and custom values are written only for a Custom origin.
            if (this.origin == ChromaticAberrationOrigin.Custom)
            {
                if (!this.customNameDefault ||
                     !this.copiedFromPropertySet)
                {
                    argTargetLayer.SetValue(PropertyNames.ChromaticAberrationCustomName, this.customName);
                }
                if (!this.customDefault ||
                     !this.copiedFromPropertySet)
                {
                    argTargetLayer.SetValue(PropertyNames.ChromaticAberrationCustom, this.custom);
                }
            }

            // If enabled origin is 'none', pasting will crash on the ChromaFringingReductionTestMobile VT.
            // We could instead prevent the origin from being 'none', 
            // but it also makes the UI display 0 as the lens selected value (instead of 'None')
            argTargetLayer.SetValue(PropertyNames.ChromaticAberrationLens, this.chromaticAberrationLens);
            // This write comes after the conditional custom write above, so this value wins
            // whenever both run.
            argTargetLayer.SetValue(PropertyNames.ChromaticAberrationCustom, this.chromaticAberrationCustom);
        }

        /// <summary>
        /// Pastes the chromatic aberration settings to a variant layer.
        /// </summary>
        /// <param name="argReadOnlyVariant">The variant. Can be null in stand-alone mode.</param>
        /// <param name="argTargetLayer">The properties to paste to.</param>
        /// <param name="argOperation">The paste operation to perform.</param>
        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // A null variant, or an image without chromatic aberration support, receives nothing.
            // Standalone style data is never added here.
            if (argReadOnlyVariant != null &&
                 argReadOnlyVariant.CoreImage.CanApplyChromaticAberration)
            {
                PasteToStylePropertySet(argTargetLayer, false);
            }
        }

        /// <summary>
        /// Pastes the chromatic aberration settings into a variant.
        /// </summary>
        /// <param name="argV">The target variant.</param>
        /// <param name="argOperation">The paste operation to perform.</param>
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // Direct paste never touches the lens value or the fringing curves.
            if (argV == null ||
                 !argV.CoreImage.CanApplyChromaticAberration)
            {
                return;
            }

            if (!this.originDefault ||
                 !this.copiedFromPropertySet)
            {
                argV.ChromaticAberrationOrigin = this.origin;
            }

            if (!this.enabledDefault ||
                 !this.copiedFromPropertySet)
            {
                argV.ChromaticAberrationEnabled = this.enabled;
            }

            // The stored origin is checked even when it was not written above. A non-Custom origin
            // skips the custom name and custom values.
            if (this.origin != ChromaticAberrationOrigin.Custom)
            {
                return;
            }

            if (!this.customNameDefault ||
                 !this.copiedFromPropertySet)
            {
                argV.ChromaticAberrationCustomName = this.customName;
            }
            if (!this.customDefault ||
                 !this.copiedFromPropertySet)
            {
                argV.ChromaticAberrationCustom = this.custom;
            }
        }
    }
}
