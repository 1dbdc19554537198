namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// The catalog collection of the images stored inside the catalog package.
    /// </summary>
    public interface ICatalogInternalsFolderCollection :
        ICatalogFolderCollection,
        ISimpleCollection
    {
    }
}
