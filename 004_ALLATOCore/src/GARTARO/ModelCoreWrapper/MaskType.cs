/*
 * Names the kinds of local adjustment mask as numbered values, from UndefinedMask at 0 up to Skin
 * at 16.
 */
namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Kind of a local adjustment mask.
    /// </summary>
    public enum MaskType
    {
        UndefinedMask,
        Brush,
        Eraser,
        FilledMask,
        Linear,
        Radial,
        Color,
        Luminosity,
        Homogeneous,
        Ai,
        Subject,
        Background,
        Sky,
        Land,
        People,
        Horizon,
        Skin,
        /// <summary>
        /// Each alias below takes its target's number, e.g. LinearGradient and LinearMask are both
        /// 4, so comparisons and switches cannot tell them apart.
        /// </summary>
        LinearGradient = Linear,
        LinearMask = Linear,
        RadialGradient = Radial,
        RadialMask = Radial,
        LumaGradient = Luminosity,
        LUMA_RANGE = Luminosity,
        SKIN = Skin,
        SKIN_TONE = Skin,
        SUBJECT = Subject,
        BACKGROUND = Background
    }
}
