namespace ALLATO.ImageCoreWrapper.Automation;

/// <summary>
/// The adjustments a smart-adjustments reference can carry over to other images.
/// </summary>
public enum SmartAdjustmentKey
{
    kSmartAdjustmentKey_Exposure,
    kSmartAdjustmentKey_WhiteBalance
}
