using ALLATO.Common;

namespace ALLATO.ImageCoreWrapper.Automation;

/// <summary>
/// What the smart-adjustments calculation gives for one image: the exposure and white balance
/// that match it to the reference, and how likely a face was found in the reference (source) and
/// in the image (target).
/// </summary>
public sealed class SmartAdjustmentsResult
{
    public SmartAdjustmentsResult(float argExposure, ColorRGB argWhiteBalance, float argSourceFaceProbability, float argTargetFaceProbability)
    {
        Exposure = argExposure;
        WhiteBalance = argWhiteBalance;
        SourceFaceProbability = argSourceFaceProbability;
        TargetFaceProbability = argTargetFaceProbability;
    }

    public float Exposure { get; }

    public ColorRGB WhiteBalance { get; }

    public float SourceFaceProbability { get; }

    public float TargetFaceProbability { get; }
}
