namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// TIFF output compression; numbered as the image engine's IC_TiffCompression, which output
    /// destinations cast it to.
    /// </summary>
    public enum TiffCompressionMethod
    {
        None,
        LZW,
        Zip
    }
}
