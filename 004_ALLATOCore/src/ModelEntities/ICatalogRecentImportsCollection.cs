namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// The catalog group of the recent import albums.
    /// </summary>
    public interface ICatalogRecentImportsCollection :
        IRecentCollection
    {
    }
}
