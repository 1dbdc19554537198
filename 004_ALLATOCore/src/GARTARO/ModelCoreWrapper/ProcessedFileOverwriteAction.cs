namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// What happens when a processed file exists already.
    /// </summary>
    public enum ProcessedFileOverwriteAction
    {
    }
}
