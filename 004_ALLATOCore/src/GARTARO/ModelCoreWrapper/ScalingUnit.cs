namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Unit of an output size.
    /// </summary>
    public enum ScalingUnit
    {
        Pixels,
        Millimeters,
        Centimeters,
        Inches,
        Pix = Pixels,
        MM = Millimeters,
        CM = Centimeters,
        IN = Inches
    }
}
