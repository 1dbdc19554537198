namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A group: a container of other collections that holds no images of its own.
    /// </summary>
    public interface IVirtualFolderCollection :
        ICatalogCollection,
        ICollectionsCollection
    {
    }
}
