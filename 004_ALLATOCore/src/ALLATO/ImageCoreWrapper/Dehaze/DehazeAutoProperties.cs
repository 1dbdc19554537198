using ALLATO.Common;

namespace ALLATO.ImageCoreWrapper.Dehaze;

/// <summary>
/// What the automatic dehaze works out for a variant: the haze colour and the levels.
/// </summary>
public sealed class DehazeAutoProperties
{
    public DehazeAutoProperties(ColorRGB argHazeColor, DehazeLevels argDehazeLevels)
    {
        HazeColor = argHazeColor;
        DehazeLevels = argDehazeLevels;
    }

    public ColorRGB HazeColor { get; }

    public DehazeLevels DehazeLevels { get; }
}
