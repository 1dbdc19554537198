namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Which keywords go into written metadata.
    /// </summary>
    public enum MetadataIncludeKeywordsMode
    {
        All,
        Export
    }
}
