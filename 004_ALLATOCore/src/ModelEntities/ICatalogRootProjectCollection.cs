namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// The root project of a catalog: the top of its collection tree.
    /// </summary>
    public interface ICatalogRootProjectCollection :
        IProjectCollection,
        ICatalogCollection
    {
    }
}
