/*
 * Copies the five gradation curves (combined and per channel) as point arrays and pastes them to
 * styles or variants. The entry is default only when every curve is default. The variant path
 * decides this per curve in CopyCurveFromVariant by comparing against the settings default, while
 * the property-set path treats an absent key as default. Style pastes skip null curves, and the
 * layer paste writes nothing for a default entry. Paste to a variant assigns all five curves,
 * nulls included.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments.Entries;

public class AdjustmentsClipboardCurvesEntry : AdjustmentsClipboardEntry {
  private PointF[]? m_rgb;
  private PointF[]? m_r;
  private PointF[]? m_g;
  private PointF[]? m_b;
  private PointF[]? m_y;

  public AdjustmentsClipboardCurvesEntry()
    : base("GradationCurve") {
  }

  [NotNull]
  public override IEnumerable<string> AffectedProperties {
    get {
      return new[] { "GradationCurve", "GradationCurveRed", "GradationCurveGreen", "GradationCurveBlue", "GradationCurveY" };
    }
  }

  public override void Copy(ICoreVariant argV) {
    bool isDefaultValue = true;
    // &= does not short-circuit, so all five curves are still copied after one has turned out
    // non-default.
    isDefaultValue &= CopyCurveFromVariant(argV, "GradationCurve", out m_rgb);
    isDefaultValue &= CopyCurveFromVariant(argV, "GradationCurveRed", out m_r);
    isDefaultValue &= CopyCurveFromVariant(argV, "GradationCurveGreen", out m_g);
    isDefaultValue &= CopyCurveFromVariant(argV, "GradationCurveBlue", out m_b);
    isDefaultValue &= CopyCurveFromVariant(argV, "GradationCurveY", out m_y);

    IsDefaultValue = isDefaultValue;
  }

  public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
    bool isDefaultValue = true;
    isDefaultValue &= DefaultCopy(argPs, "GradationCurve", out m_rgb);
    isDefaultValue &= DefaultCopy(argPs, "GradationCurveRed", out m_r);
    isDefaultValue &= DefaultCopy(argPs, "GradationCurveGreen", out m_g);
    isDefaultValue &= DefaultCopy(argPs, "GradationCurveBlue", out m_b);
    isDefaultValue &= DefaultCopy(argPs, "GradationCurveY", out m_y);

    IsDefaultValue = isDefaultValue;
  }

  private static bool CopyCurveFromVariant(ICoreVariant argV, string argKey, out PointF[]? argValue) {
    argValue = null;
    // A null variant yields a null curve that counts as default.
    if (argV == null) {
      return true;
    }

    // A key the variant cannot supply counts as default.
    if (!argV.TryGetValue(argKey, out PointF[]? variantValue)) {
      argValue = CloneList(variantValue);
      return true;
    }

    VariantSettings settings = argV.Settings;
    // Settings may be null, in which case no default exists and the null-value check below
    // decides. The comparison is element by element in order: a default of [(0,0),(1,1)] equals a
    // value of [(0,0),(1,1)] but not [(1,1),(0,0)].
    PointF[]? defaultValue = null;
    if (settings != null) {
      defaultValue = settings.GetDefaultValue<PointF[]>(argKey);
    }

    // The clone is stored before the default comparison, so the entry keeps the value whatever the
    // outcome.
    argValue = CloneList(variantValue);
    if (defaultValue is null) {
      // If default value is none found, only consider setting value if not null:
      return variantValue is null;
    }

    if (variantValue is null) {
      // No point in checking when the default value is non-null. Coincidental
      // equality of the two curves is not acceptable.
      return false;
    }

    // Otherwise, do a full comparison to see if the given value is the same as the default:
    return defaultValue.SequenceEqual(variantValue);
  }

  private static PointF[]? CloneList(PointF[]? argList) {
    // Array.Clone gives a new array, and since PointF is a struct the points themselves are
    // copied, so later edits to either array do not reach the other.
    return (PointF[])(argList?.Clone() ?? null);
  }

  public override void PasteToStylePropertySet([NotNull] IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
    SetIfNotNull(argTargetLayer, "GradationCurve", m_rgb);
    SetIfNotNull(argTargetLayer, "GradationCurveRed", m_r);
    SetIfNotNull(argTargetLayer, "GradationCurveGreen", m_g);
    SetIfNotNull(argTargetLayer, "GradationCurveBlue", m_b);
    SetIfNotNull(argTargetLayer, "GradationCurveY", m_y);
  }

  public override void PasteToStyleLayer([NotNull] ICoreVariant argReadOnlyVariant, [NotNull] IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
    // A default entry is not pasted into style layers at all.
    if (IsDefaultValue) {
      return;
    }

    SetIfNotNull(argTargetLayer, "GradationCurve", m_rgb);
    SetIfNotNull(argTargetLayer, "GradationCurveRed", m_r);
    SetIfNotNull(argTargetLayer, "GradationCurveGreen", m_g);
    SetIfNotNull(argTargetLayer, "GradationCurveBlue", m_b);
    SetIfNotNull(argTargetLayer, "GradationCurveY", m_y);
  }

  private static void SetIfNotNull([NotNull] IPropertySet argTargetLayer, string argKey, PointF[]? argPointFs) {
    if (argPointFs is null) {
      return;
    }

    argTargetLayer.SetValue(argKey, argPointFs);
  }

  public override void Paste([NotNull] ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
    argV.GradationCurve = m_rgb;
    argV.GradationCurveRed = m_r;
    argV.GradationCurveGreen = m_g;
    argV.GradationCurveBlue = m_b;
    argV.GradationCurveY = m_y;
  }
}
