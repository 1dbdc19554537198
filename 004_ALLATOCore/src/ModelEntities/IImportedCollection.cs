// Missing part: the album that an import fills (ImportedAlbumCollection), written from its callers.
namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Album created by one import; it takes the imported images and is listed among the recent
    /// imports.
    /// </summary>
    public interface IImportedCollection :
        ICatalogCollection,
        IImportedImageConsumerCollection
    {
    }
}
