namespace ALLATO.ModelEntities.Filters
{
    /// <summary>
    /// How the parts of a search combine: all must match, or any one is enough.
    /// </summary>
    public enum FiltersMatchType
    {
        MatchAll,
        MatchAny
    }
}
