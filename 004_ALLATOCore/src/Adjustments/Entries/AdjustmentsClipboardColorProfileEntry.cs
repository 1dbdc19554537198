/*
 * Holds a single color profile taken from a variant or a property set and applies it to a style
 * layer or a variant. An embedded input profile is refused unless the target image is a processed
 * file.
 */
using System.Collections.Generic;

using ALLATO.Common.ColorProfiles;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries;

public class AdjustmentsClipboardColorProfileEntry : AdjustmentsClipboardEntry {
  private McICCProfile? m_profile;

  public AdjustmentsClipboardColorProfileEntry()
    : base("ColorProfile") {
  }

  public override IEnumerable<string> AffectedProperties {
    get { return new[] { "ColorProfile" }; }
  }

  public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
    IsDefaultValue = DefaultCopy(argPs, "ColorProfile", out m_profile);
  }

  public override void Copy(ICoreVariant argV) {
    m_profile = argV.ColorProfile;
    IsDefaultValue = !argV.Settings.Contains("ColorProfile", false);
  }

  public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
    // Writes the stored profile as it is, null included, with no embedded-profile check.
    argTargetLayer.SetValue("ColorProfile", m_profile);
  }

  public override void PasteToStyleLayer(ICoreVariant? argReadOnlyVariant, IPropertySet? argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
    if (m_profile is null) {
      return;
    }

    // A missing variant or image counts as not processed, because != true also rejects null. Local
    // profiles pass this check regardless.
    if (!m_profile.isLocal && ColorProfileLibrary.IsEmbeddedInputProfile(m_profile) && argReadOnlyVariant?.CoreImage?.IsProcessedFile != true) {
      return;
    }

    if (argTargetLayer is not null) {
      argTargetLayer.SetValue("ColorProfile", m_profile);
    }
  }

  public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
    if (m_profile is null || argV is null) {
      return;
    }

    // Unlike the style-layer path, isLocal is not consulted here, so any embedded input profile is
    // skipped for an unprocessed image.
    if (ColorProfileLibrary.IsEmbeddedInputProfile(m_profile) && argV.CoreImage?.IsProcessedFile != true) {
      return;
    }

    argV.ColorProfile = m_profile;
  }
}
