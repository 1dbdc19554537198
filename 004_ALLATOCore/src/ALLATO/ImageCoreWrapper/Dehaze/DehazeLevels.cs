using ALLATO.Common;

namespace ALLATO.ImageCoreWrapper.Dehaze;

/// <summary>
/// The black and white points the dehaze filter stretches the image to.
/// </summary>
public readonly struct DehazeLevels
{
    public DehazeLevels(ColorRGB argLow, ColorRGB argHigh)
    {
        Low = argLow;
        High = argHigh;
    }

    public ColorRGB Low { get; }

    public ColorRGB High { get; }
}
