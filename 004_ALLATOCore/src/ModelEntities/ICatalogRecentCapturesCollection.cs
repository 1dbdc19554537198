namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// The catalog group of the recent capture albums.
    /// </summary>
    public interface ICatalogRecentCapturesCollection :
        IRecentCollection
    {
    }
}
