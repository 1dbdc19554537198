namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Assisted review verdict on the eyes of a face.
    /// </summary>
    public enum McAssistedReviewEyesState
    {
        CannotDetermine,
        Open,
        LikelyClosed,
        Closed,
        CantTell = CannotDetermine
    }
}
