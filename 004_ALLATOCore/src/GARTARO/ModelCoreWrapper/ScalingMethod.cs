namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// How an output size is computed.
    /// </summary>
    public enum ScalingMethod
    {
        Proportional,
        Percent,
        PixByWidth,
        PixByHeight,
        PixBySize,
        Longest,
        Shortest
    }
}
