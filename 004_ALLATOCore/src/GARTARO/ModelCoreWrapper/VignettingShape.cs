namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Shape of the lens vignetting correction.
    /// </summary>
    public enum VignettingShape
    {
    }
}
