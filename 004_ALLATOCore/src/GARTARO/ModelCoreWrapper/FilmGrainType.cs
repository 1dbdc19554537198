namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Film grain look.
    /// </summary>
    public enum FilmGrainType
    {
        NoFilm,
        Fine,
        Modern,
        Defined,
        Sharp,
        Focused
    }
}
