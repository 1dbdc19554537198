namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Assisted review verdict on the focus of the eyes.
    /// </summary>
    public enum McAssistedReviewEyesFocus
    {
        CannotDetermine,
        Open,
        LikelyOutOfFocus,
        OutOfFocus,
        Closed,
        CantTell = CannotDetermine
    }
}
