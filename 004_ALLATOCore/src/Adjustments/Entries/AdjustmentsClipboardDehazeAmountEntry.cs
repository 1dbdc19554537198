/*
 * Wraps a plain float entry for DehazeAmount and adds one step before pasting. If the source had a
 * nonzero amount and an undefined haze color, and the target lacks valid dehaze levels or a valid
 * calculated haze color, a background-layer item for the target is handed to the auto-properties
 * job. IsDefaultValue and the copy and paste of the amount itself are delegated to the inner
 * entry. The extra source fields only feed that check.
 */
using System.Collections.Generic;

using ALLATO.Common;
using ALLATO.Core.Dehaze;
using ALLATO.ImageCoreWrapper.Dehaze;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments.Entries;

public class AdjustmentsClipboardDehazeAmountEntry : AdjustmentsClipboardEntry {
  /// <summary>
  /// Inner entry that stores and pastes the amount itself.
  /// </summary>
  private readonly AdjustmentsClipboardSimpleEntry<float> m_amountEntry = new AdjustmentsClipboardSimpleEntry<float>("DehazeAmount");
  [NotNull]
  private readonly CalculateDehazeAutoPropertiesJob m_job;
  private float m_sourceDehazeAmount;
  private ColorRGB m_sourceManualHazeColor = DehazeOperations.UndefinedHazeColor;

  public override bool IsDefaultValue {
    get {
      return m_amountEntry.IsDefaultValue;
    }
    set {
      m_amountEntry.IsDefaultValue = value;
    }
  }

  public AdjustmentsClipboardDehazeAmountEntry([NotNull] IDehazeAutoPropertiesCalculator argCalculator)
    : base("DehazeAmount") {
    m_job = new CalculateDehazeAutoPropertiesJob(argCalculator);
  }

  public override IEnumerable<string> AffectedProperties {
    get { return new[] { "DehazeAmount" }; }
  }

  public override void Copy([NotNull] ICoreVariant argSourceVariant) {
    m_sourceDehazeAmount = argSourceVariant.DehazeAmount;
    m_sourceManualHazeColor = argSourceVariant.DehazeColor;
    m_amountEntry.Copy(argSourceVariant);
  }

  public override void Copy([CanBeNullAttribute] ICoreVariant argSourceVariant, IReadOnlyPropertySet argSourceProperties) {
    // Absent keys fall back to 0, which rules out the calculation, and to the undefined haze
    // color.
    m_sourceDehazeAmount = argSourceProperties.GetValue("DehazeAmount", 0f);
    m_sourceManualHazeColor = argSourceProperties.GetValue("DehazeColor", DehazeOperations.UndefinedHazeColor);
    m_amountEntry.Copy(argSourceVariant, argSourceProperties);
  }

  public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
    // Passing no variant skips the haze-color calculation, so only the amount is written.
    PasteToStyleLayer(null, argTargetLayer, AdjustmentsClipboard.PasteOperation.CopyApply);
  }

  public override void PasteToStyleLayer([CanBeNullAttribute] ICoreVariant argReadOnlyVariant, [NotNull] IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
    // The job is handed its item before the amount is pasted into the layer.
    if (argReadOnlyVariant is not null &&
        IsAutoHazeColorCalculationRequired(m_sourceDehazeAmount, m_sourceManualHazeColor, argReadOnlyVariant)) {
      var job = DehazeAutoColorProcessingQueueItem.CreateForBackgroundLayer(argReadOnlyVariant, argIsManualRecalculate: false);
      m_job.Do(job);
    }

    m_amountEntry.PasteToStyleLayer(argReadOnlyVariant, argTargetLayer, argOperation);
  }

  public override void Paste([NotNull] ICoreVariant argTargetVariant, AdjustmentsClipboard.PasteOperation argOperation) {
    if (IsAutoHazeColorCalculationRequired(m_sourceDehazeAmount, m_sourceManualHazeColor, argTargetVariant)) {
      var job = DehazeAutoColorProcessingQueueItem.CreateForBackgroundLayer(argTargetVariant, argIsManualRecalculate: false);
      m_job.Do(job);
    }

    m_amountEntry.Paste(argTargetVariant, argOperation);
  }

  private static bool IsAutoHazeColorCalculationRequired(float argAmount, ColorRGB argSourceManualHazeColor, [NotNull] ICoreVariant argTargetVariant) {
    if (argAmount == 0f) {
      // No point in calculating if it's not supposed to affect things
      return false;
    }
    // This is true when the source haze color is not defined. Example: an amount of 0.3, an
    // undefined source color and a target with valid levels but no valid calculated color give
    // true. An amount of 0 always gives false.
    bool sourceColorUsesManualColor = !DehazeOperations.IsHazeColorDefined(argSourceManualHazeColor);
    bool haveValidDehazeLevels = DehazePropertiesProvider.ContainsValidDehazeLevels(argTargetVariant);
    bool haveValidCalculatedDehazeColor = DehazePropertiesProvider.ContainsValidCalculatedDehazeColor(argTargetVariant);
    return sourceColorUsesManualColor && (!haveValidDehazeLevels || !haveValidCalculatedDehazeColor);
  }
}
