/*
 * Stores the five gradation curves (master, red, green, blue and Y) as cloned point arrays and
 * writes them back to variants or style property sets. Either Copy overload fills all five fields.
 * Each sets IsDefaultValue only when every curve counts as default, because the per-curve results
 * are combined with &=. A variant copy compares each curve with the default in the variant's
 * settings, while a property-set copy treats a curve as default when its key is absent. Style
 * pastes skip null curves, whereas Paste assigns all five to the variant, null ones included.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;

namespace ALLATO.Core.Adjustments
{
    /// <summary>
    ///     Coordinates copying and pasting of the GradationCurves property for both Variants and Styles
    /// </summary>
    public class AdjustmentsClipboardCurvesEntry : AdjustmentsClipboardEntry
    {
        /// <summary>
        /// One copied curve per key, in the order of AffectedProperties; null when no value was
        /// read for that key or the value itself was null.
        /// </summary>
        private PointF[] m_rgb;
        private PointF[] m_r;
        private PointF[] m_g;
        private PointF[] m_b;
        private PointF[] m_y;

        public AdjustmentsClipboardCurvesEntry() : base("GradationCurve")
        {
        }

        /// <inherit />
        [NotNull]
        public override IEnumerable<string> AffectedProperties
        {
            get
            {
                return new[] { "GradationCurve", "GradationCurveRed", "GradationCurveGreen", "GradationCurveBlue", "GradationCurveY" };
            }
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV)
        {
            // tricky since the property-value might have been default-set.
            // we need to check whether this is the case and store the information.
            bool defaultValue = true;
            // &= does not short-circuit, so all five fields are refreshed on every copy. For
            // example, if only the red curve differs from its default, defaultValue ends false
            // while the other four arrays are still stored.
            defaultValue &= CopyCurveFromVariant(argV, "GradationCurve", out m_rgb);
            defaultValue &= CopyCurveFromVariant(argV, "GradationCurveRed", out m_r);
            defaultValue &= CopyCurveFromVariant(argV, "GradationCurveGreen", out m_g);
            defaultValue &= CopyCurveFromVariant(argV, "GradationCurveBlue", out m_b);
            defaultValue &= CopyCurveFromVariant(argV, "GradationCurveY", out m_y);

            IsDefaultValue = defaultValue;
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            // tricky since the property-value might have been default-set.
            // we need to check whether this is the case and store the information.
            bool defaultValue = true;
            // DefaultCopy returns true when the key is missing, so the entry is default only if
            // none of the five keys is set in the property set. For a missing key, the field holds
            // whatever TryGetValue wrote to its out argument.
            defaultValue &= DefaultCopy(argPs, "GradationCurve", out m_rgb);
            defaultValue &= DefaultCopy(argPs, "GradationCurveRed", out m_r);
            defaultValue &= DefaultCopy(argPs, "GradationCurveGreen", out m_g);
            defaultValue &= DefaultCopy(argPs, "GradationCurveBlue", out m_b);
            defaultValue &= DefaultCopy(argPs, "GradationCurveY", out m_y);

            IsDefaultValue = defaultValue;
        }

        /// <summary>
        /// Returns true when the curve counts as default: there is no variant, the variant cannot
        /// read the key, or the value equals the settings' default polygon point by point. The
        /// array stored in argValue is a clone, so later changes to the variant's array do not
        /// reach the clipboard.
        /// </summary>
        private static bool CopyCurveFromVariant(ICoreVariant argV, string argKey, out PointF[] argValue)
        {
            argValue = null;

            if (argV == null)
            {
                return true;
            }

            PointF[] val;
            // If TryGetValue fails, val is default, so the result saved is null and the curve is
            // reported as default.
            if (!argV.TryGetValue(argKey, out val))
            {
                argValue = CloneList(val);
                return true;
            }

            VariantSettings vset = argV.Settings;

            PointF[] defaultPolygon = null;
            if (vset != null)
            {
                defaultPolygon = vset.GetDefaultValue<PointF[]>(argKey);
            }

            argValue = CloneList(val);
            // With no stored default, only a null curve counts as default. With a default, a null
            // curve counts as changed and a non-null one must match element for element, so a
            // three-point curve against a two-point default gives false.
            if (defaultPolygon == null)
            {
                return val == null;
            }
            else
            {
                if (val == null)
                {
                    return false;
                }
                else
                {
                    return defaultPolygon.SequenceEqual(val);
                }
            }
        }

        /// <summary>
        /// Array.Clone copies the PointF structs by value, and a null input passes through as null.
        /// </summary>
        private static PointF[] CloneList(PointF[] argList)
        {
            return (PointF[])argList?.Clone();
        }

        /// <inherit />
        public override void PasteToStylePropertySet([NotNull] IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            SetIfNotNull(argTargetLayer, "GradationCurve", m_rgb);
            SetIfNotNull(argTargetLayer, "GradationCurveRed", m_r);
            SetIfNotNull(argTargetLayer, "GradationCurveGreen", m_g);
            SetIfNotNull(argTargetLayer, "GradationCurveBlue", m_b);
            SetIfNotNull(argTargetLayer, "GradationCurveY", m_y);
        }

        /// <inherit />
        public override void PasteToStyleLayer([NotNull]ICoreVariant argReadOnlyVariant, [NotNull] IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // Unlike PasteToStylePropertySet, this writes nothing at all when every curve was
            // default at copy time.
            if (IsDefaultValue)
            {
                return;
            }

            // should always overwrite the layer
            SetIfNotNull(argTargetLayer, "GradationCurve", m_rgb);
            SetIfNotNull(argTargetLayer, "GradationCurveRed", m_r);
            SetIfNotNull(argTargetLayer, "GradationCurveGreen", m_g);
            SetIfNotNull(argTargetLayer, "GradationCurveBlue", m_b);
            SetIfNotNull(argTargetLayer, "GradationCurveY", m_y);
        }

        /// <summary>
        /// Null curves are skipped, so any value the layer already holds for that key is left
        /// untouched.
        /// </summary>
        private static void SetIfNotNull([NotNull] IPropertySet argTargetLayer, string argKey, PointF[] argPointFs)
        {
            if (argPointFs == null)
            {
                return;
            }

            argTargetLayer.SetValue(argKey, argPointFs);
        }

        /// <inherit />
        public override void Paste([NotNull] ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            argV.GradationCurve = m_rgb;
            argV.GradationCurveRed = m_r;
            argV.GradationCurveGreen = m_g;
            argV.GradationCurveBlue = m_b;
            argV.GradationCurveY = m_y;
        }
    }
}
