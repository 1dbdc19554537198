namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// An album whose variants are kept in step with a collection of the cloud sync service.
    /// </summary>
    public interface ICloudCollection :
        IAlbumCollection
    {
    }
}
