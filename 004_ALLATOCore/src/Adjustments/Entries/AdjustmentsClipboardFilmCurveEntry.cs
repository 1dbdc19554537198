/*
 * Carries a film curve between variants and styles, matched to the target's product. It uses the
 * same curve if the product ids agree, otherwise the product's curve with the same display name.
 * Property-set copies resolve a curve name through the color profile library, and style property
 * sets store the curve's file name. Pastes to layers or variants write only when a suitable curve
 * is found.
 */
using System;
using System.Collections.Generic;

using ALLATO.Common.ColorProfiles;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments.Entries;

public class AdjustmentsClipboardFilmCurveEntry : AdjustmentsClipboardEntry {
  private FilmCurve? curve;
  private IColorProfileLibrary m_colorProfileLibrary;

  public AdjustmentsClipboardFilmCurveEntry(IColorProfileLibrary colorProfileLibrary)
    : base("FilmCurve") {
    // A null library is rejected up front because both the name lookup and the product matching
    // use it.
    if (colorProfileLibrary is null) {
      throw new ArgumentException("ColorProfileLibrary cannot be null", nameof(colorProfileLibrary));
    }

    m_colorProfileLibrary = colorProfileLibrary;
  }

  public override IEnumerable<string> AffectedProperties {
    get {
      return new[] { "FilmCurve" };
    }
  }

  public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
    IsDefaultValue = DefaultCopy(argPs, "FilmCurve", out string? curveName);
    curve = null;
    // A null or whitespace name leaves the curve null, so later pastes write nothing.
    if (!string.IsNullOrWhiteSpace(curveName)) {
      curve = m_colorProfileLibrary.GetFilmCurve(curveName);
    }
  }

  public override void Copy(ICoreVariant argV) {
    curve = argV.FilmCurve;
    IsDefaultValue = !argV.Settings.Contains("FilmCurve", false);
  }

  public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
    if (curve is not null) {
      argTargetLayer.SetValue("FilmCurve", curve.FileName);
    }
  }

  public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
    if (FindSuitableCurve(argReadOnlyVariant.ProductId, curve, out FilmCurve? result, m_colorProfileLibrary)) {
      argTargetLayer.SetValue("FilmCurve", result!.FileName);
    }
  }

  public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
    if (FindSuitableCurve(argV.ProductId, curve, out FilmCurve? result, m_colorProfileLibrary)) {
      argV.FilmCurve = result;
    }
  }

  public static bool FindSuitableCurve(string argTargetVariantProductId, FilmCurve? curve, out FilmCurve? result, IColorProfileLibrary colorProfileLibrary) {
    result = null;
    if (curve is not null) {
      if (curve.ProductId == argTargetVariantProductId) {
        result = curve;

        return true;
      }

      // An empty target id skips the product lookup and ends in false. Example: a curve from
      // product A with display name Standard, pasted to product B, resolves to the first of B's
      // curves whose display name is Standard.
      var product = string.IsNullOrEmpty(argTargetVariantProductId) ? null : colorProfileLibrary.GetProductFromID(argTargetVariantProductId);
      if (product is not null) {
        foreach (var filmCurve in product.FilmCurves) {
          if (filmCurve.DisplayName == curve.DisplayName) {
            result = filmCurve;

            return true;
          }
        }
      }
    }

    return false;
  }
}
