using ALLATO.Core.DestinationProcessing;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.MultiImaging;

/// <summary>
/// The lens corrections of one input image of a multi-image merge, as its process settings give
/// them.
/// </summary>
public sealed class MultiImageLensSettings
{
    public MultiImageLensSettings(IC_LensRadialBlur argRadialBlur, bool argDiffractionBlur)
    {
        RadialBlur = argRadialBlur;
        DiffractionBlur = argDiffractionBlur;
    }

    public IC_LensRadialBlur RadialBlur { get; }

    public bool DiffractionBlur { get; }
}

/// <summary>
/// Takes the lens corrections out of an image's process settings for the merge.
/// </summary>
public class LensSettingsExtractor
{
    public enum LensSettingsExtractorResult
    {
        Success,
        NoProcessSettings
    }

    public LensSettingsExtractorResult Extract(ICProcessSettings argSettings, out MultiImageLensSettings argLensSettings)
    {
        if (argSettings == null)
        {
            argLensSettings = null;
            return LensSettingsExtractorResult.NoProcessSettings;
        }
        var imageSettings = argSettings.Get().imageProcessSettings;
        argLensSettings = new MultiImageLensSettings(imageSettings.lensRadialBlur, imageSettings.lensDiffractionBlur);
        return LensSettingsExtractorResult.Success;
    }
}
