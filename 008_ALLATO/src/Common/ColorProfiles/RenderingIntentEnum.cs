namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// The explicit numbers keep each value fixed if members are reordered.
    /// </summary>
    public enum RenderingIntentEnum
    {
        Perceptual = 0,
        Relative = 1,
        Saturation = 2,
        Absolute = 3
    }
}
