namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A smart album stored in a catalog.
    /// </summary>
    public interface ICatalogSmartCollection :
        ISmartCollection,
        ICatalogCollection
    {
    }
}
