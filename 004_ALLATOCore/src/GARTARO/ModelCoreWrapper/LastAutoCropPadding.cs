namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Padding used by the last auto crop.
    /// </summary>
    public enum LastAutoCropPadding
    {
    }
}
