namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Which watermark an output recipe puts on its images.
    /// </summary>
    public enum WatermarkType
    {
        None,
        Text,
        Image
    }
}
