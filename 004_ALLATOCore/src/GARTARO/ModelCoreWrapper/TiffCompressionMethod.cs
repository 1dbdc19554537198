namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// TIFF output compression.
    /// </summary>
    public enum TiffCompressionMethod
    {
        LZW,
        Zip
    }
}
