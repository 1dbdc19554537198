namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Which adjustments go with an exported original.
    /// </summary>
    public enum ExportOriginalAdjustments
    {
    }
}
