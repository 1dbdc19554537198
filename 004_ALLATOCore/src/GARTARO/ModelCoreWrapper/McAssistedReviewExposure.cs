namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Assisted review verdict on the exposure.
    /// </summary>
    public enum McAssistedReviewExposure
    {
        Poor,
        BadExposure
    }
}
