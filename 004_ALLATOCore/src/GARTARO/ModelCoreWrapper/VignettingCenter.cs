namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Where the lens vignetting correction is centred.
    /// </summary>
    public enum VignettingCenter
    {
        DefaultCenter,
        skhLVC_ImageCenter
    }
}
