namespace ALLATO.ModelEntities.Filters
{
    /// <summary>
    /// Built-in searches a criteria can be set up from; the preset's number picks the value, e.g.
    /// which of the six ratings (0 to 5 stars) to find.
    /// </summary>
    public enum FiltersPresetsType
    {
        All_6_starsRating
    }
}
