namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// How a crop is applied when exporting.
    /// </summary>
    public enum CropExportMethod
    {
        WholeImage,
        FillCanvas,
        CropToJPeg,
        ExportOriginalUncropped
    }
}
