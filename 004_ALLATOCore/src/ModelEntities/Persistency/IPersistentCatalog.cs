/*
 * Has no access modifier, so it is internal by C# default. It combines the catalog and
 * persistent-document contracts and adds one method.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// IPersistentCatalog
    /// </summary>
    interface IPersistentCatalog : ICatalogDocument, IPersistentDocument
    {
        #region Public Methods

        ICatalogFolderCollection AddLoadedFolderCollection(IPersistencyCollectionData data);

        #endregion
    }
}
