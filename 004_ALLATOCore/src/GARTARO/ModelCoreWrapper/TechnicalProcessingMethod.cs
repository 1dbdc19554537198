namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Technical processing method of a variant.
    /// </summary>
    public enum TechnicalProcessingMethod
    {
    }
}
