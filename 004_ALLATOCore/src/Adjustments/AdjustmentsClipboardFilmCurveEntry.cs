/*
 * Carries a film curve between variants and style layers. A property-set copy reads only a curve
 * name and resolves it through the injected library, while a variant copy takes the curve object.
 * Every paste to a variant or style layer goes through FindSuitableCurve, which adapts the curve
 * to the target's product or pastes nothing.
 */
using System;
using ALLATO.Common.ColorProfiles;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardFilmCurveEntry : AdjustmentsClipboardEntry
    {
        private FilmCurve curve = null;
        IColorProfileLibrary m_colorProfileLibrary;
        public AdjustmentsClipboardFilmCurveEntry(IColorProfileLibrary colorProfileLibrary) : base("FilmCurve")
        {
            // Required up front because the name lookup in Copy and the product lookup in
            // FindSuitableCurve both use it.
            if(colorProfileLibrary == null)
            {
                throw new ArgumentException("ColorProfileLibrary cannot be null", "colorProfileLibrary");
            }
            m_colorProfileLibrary = colorProfileLibrary;
        }
        public override System.Collections.Generic.IEnumerable<string> AffectedProperties
        {
            get
            {
                return new[] { "FilmCurve" };
            }
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            IsDefaultValue = DefaultCopy(argPs, "FilmCurve", out string curveName);
            // A blank or missing curve name leaves no curve held.
            curve = null;
            if (!string.IsNullOrWhiteSpace(curveName))
            {
                curve = m_colorProfileLibrary.GetFilmCurve(curveName);
            }
        }

        public override void Copy(ICoreVariant argV)
        {
            curve = argV.FilmCurve;
            // Default means the variant has no explicit FilmCurve setting, whatever curve object
            // was read.
            IsDefaultValue = !argV.Settings.Contains("FilmCurve");
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            // Stores the file name rather than the object; a null curve writes nothing.
            if (curve != null)
                argTargetLayer.SetValue("FilmCurve", curve.FileName);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (FindSuitableCurve(argReadOnlyVariant.ProductId, curve, out FilmCurve suitableCurve, m_colorProfileLibrary))
                argTargetLayer.SetValue("FilmCurve", suitableCurve.FileName);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (FindSuitableCurve(argV.ProductId, curve, out FilmCurve suitableCurve, m_colorProfileLibrary))
                argV.FilmCurve = suitableCurve;
        }

        /// <summary>
        /// Example: a curve with ProductId A and display name X, pasted to product B, yields B's
        /// curve named X if B lists one. If B is unknown, the target ID is empty, or no name
        /// matches, result stays null and false is returned.
        /// </summary>
        public static bool FindSuitableCurve(string argTargetVariantProductId, FilmCurve curve,
            out FilmCurve result, IColorProfileLibrary colorProfileLibrary)
        {
            result = null;
            if (curve != null)
            {
                if (curve.ProductId == argTargetVariantProductId)
                {
                    result = curve;
                    return true;
                }

                var product = string.IsNullOrEmpty(argTargetVariantProductId)
                            ? null
                            : colorProfileLibrary.GetProductFromID(argTargetVariantProductId);
                if (product != null)
                {
                    foreach (var c in product.FilmCurves)
                    {
                        if (c.DisplayName == curve.DisplayName)
                        {
                            result = c;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
