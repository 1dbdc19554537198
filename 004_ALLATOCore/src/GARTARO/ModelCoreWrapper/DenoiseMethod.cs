namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Noise reduction method.
    /// </summary>
    public enum DenoiseMethod
    {
        DenoiseMethodNone,
        Default,
        EnhancedNR,
        ISO_CLAHE,
        Ai,
        AI = Ai
    }
}
