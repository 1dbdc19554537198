/*
 * Captures the four color balance values (master, shadow, midtone, highlight) from a variant or a
 * property set and writes them back onto a style property set or a variant. Both copy paths fill
 * the four nullable fields and set IsDefaultValue. Every paste path ends in
 * PasteToStylePropertySet, so only values that are present are written.
 */
using System.Collections.Generic;

using ALLATO.Common;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments.Entries;

public class AdjustmentsClipboardColorBalanceEntry : AdjustmentsClipboardEntry {
  private ColorRGB? m_master;
  private ColorRGB? m_shadow;
  private ColorRGB? m_midtone;
  private ColorRGB? m_highlight;

  public AdjustmentsClipboardColorBalanceEntry()
    : base("ColorBalanceGroup") {
  }

  public override IEnumerable<string> AffectedProperties {
    get {
      return new[] {"ColorBalance", "ColorBalanceShadow", "ColorBalanceMidtone", "ColorBalanceHighlight"};
    }
  }

  public override void Copy(ICoreVariant argV) {
    // The entry counts as user-set when any of the four keys is in the settings. The four values
    // are copied whether or not they were set.
    bool isSetByUser = argV.Settings.Contains("ColorBalance", false);
    isSetByUser |= argV.Settings.Contains("ColorBalanceShadow", false);
    isSetByUser |= argV.Settings.Contains("ColorBalanceMidtone", false);
    isSetByUser |= argV.Settings.Contains("ColorBalanceHighlight", false);

    IsDefaultValue = !isSetByUser;
    m_master = argV.ColorBalance;
    m_shadow = argV.ColorBalanceShadow;
    m_midtone = argV.ColorBalanceMidtone;
    m_highlight = argV.ColorBalanceHighlight;
  }

  public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
    bool useValue = false;
    // The non-short-circuit |= makes all four TryGetValue calls run, so every field is refreshed
    // even after an earlier key was found.
    useValue |= argPs.TryGetValue("ColorBalance", out m_master);
    useValue |= argPs.TryGetValue("ColorBalanceShadow", out m_shadow);
    useValue |= argPs.TryGetValue("ColorBalanceMidtone", out m_midtone);
    useValue |= argPs.TryGetValue("ColorBalanceHighlight", out m_highlight);

    IsDefaultValue = !useValue;
  }

  public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
    if (m_master.HasValue) {
      argTargetLayer.SetValue("ColorBalance", m_master.Value);
    }
    if (m_shadow.HasValue) {
      argTargetLayer.SetValue("ColorBalanceShadow", m_shadow.Value);
    }
    if (m_midtone.HasValue) {
      argTargetLayer.SetValue("ColorBalanceMidtone", m_midtone.Value);
    }
    if (m_highlight.HasValue) {
      argTargetLayer.SetValue("ColorBalanceHighlight", m_highlight.Value);
    }
  }

  public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
    PasteToStylePropertySet(argTargetLayer, false);
  }

  public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
    // The variant is passed as the target property set, so pasting to a variant uses the same
    // null-skipping writes as pasting to a style. The paste operation is not used.
    PasteToStylePropertySet(argV, false);
  }
}
