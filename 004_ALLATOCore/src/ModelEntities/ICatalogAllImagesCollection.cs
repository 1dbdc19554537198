namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// The catalog collection that holds every image of the catalog.
    /// </summary>
    public interface ICatalogAllImagesCollection :
        ICatalogCollection,
        ISimpleCollection
    {
    }
}
