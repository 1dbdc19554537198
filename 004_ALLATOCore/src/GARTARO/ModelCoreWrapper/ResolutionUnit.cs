namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Unit of an output resolution.
    /// </summary>
    public enum ResolutionUnit
    {
        ORIGINAL,
        DotsPerInch,
        DotsPerCentimeter,
        DotsPerMillimeter,
        INCH = DotsPerInch,
        CM = DotsPerCentimeter
    }
}
