namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Unit of the output sharpening viewing distance.
    /// </summary>
    public enum SharpeningOutputViewingDistanceUnit
    {
        CM,
        INCH,
        DIM_PERCENTAGE
    }
}
