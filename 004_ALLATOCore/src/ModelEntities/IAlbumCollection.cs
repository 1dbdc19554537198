namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A standard album: a user collection whose contents are added and removed by hand.
    /// </summary>
    public interface IAlbumCollection :
        ICatalogCollection,
        IImportedImageConsumerCollection
    {
    }
}
