using ALLATO.Common;
using ALLATO.Core.DestinationProcessing;
using ALLATO.ImageCoreWrapper.ImageCore;

namespace ALLATO.ImageCoreWrapper.Dehaze;

/// <summary>
/// Haze colour and dehaze levels. The automatic analysis of an image's pixels is the engine's
/// own algorithm and is not rebuilt here: <see cref="ComputeHazeColor"/> reports no haze colour and
/// <see cref="ComputeDehazeLevels"/> the neutral levels, so callers fall back to the colour taken
/// from the white balance (<see cref="CalculateInitialAutoHazeColor"/>).
/// </summary>
public static class DehazeOperations
{
    /// <summary>
    /// Negative channels mark a colour that was never set or calculated.
    /// </summary>
    public static readonly ColorRGB UndefinedHazeColor = new ColorRGB(-1f, -1f, -1f);

    public static readonly ColorRGB DefaultLevelsLow = new ColorRGB(0f, 0f, 0f);

    public static readonly ColorRGB DefaultLevelsHigh = new ColorRGB(1f, 1f, 1f);

    public static bool IsHazeColorDefined(ColorRGB argColor) => argColor.R >= 0f && argColor.G >= 0f && argColor.B >= 0f;

    /// <summary>
    /// Haze is grey in the scene, so before white balance it has the colour that the white
    /// balance multipliers turn grey: their inverse, scaled so the brightest channel is 1.
    /// </summary>
    public static ColorRGB CalculateInitialAutoHazeColor(ColorRGB argWhiteBalance)
    {
        if (argWhiteBalance.R <= 0f || argWhiteBalance.G <= 0f || argWhiteBalance.B <= 0f)
            return new ColorRGB(1f, 1f, 1f);

        var inverse = new ColorRGB(1f / argWhiteBalance.R, 1f / argWhiteBalance.G, 1f / argWhiteBalance.B);
        float max = inverse.MaxChannel;
        return new ColorRGB(inverse.R / max, inverse.G / max, inverse.B / max);
    }

    public static ColorRGB ComputeHazeColor(IImageCoreImage argImage, ICProcessSettings argProcessSettings, int argLayerIndexIgnoringDisabledLayers)
    {
        if (argImage == null)
            throw new ArgumentNullException(nameof(argImage));

        return UndefinedHazeColor;
    }

    public static DehazeLevels ComputeDehazeLevels(IImageCoreImage argImage, ICProcessSettings argProcessSettings)
    {
        if (argImage == null)
            throw new ArgumentNullException(nameof(argImage));

        return new DehazeLevels(DefaultLevelsLow, DefaultLevelsHigh);
    }
}
