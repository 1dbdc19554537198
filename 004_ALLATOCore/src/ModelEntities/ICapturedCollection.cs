namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A recent album made by a capture; it receives the captured images.
    /// </summary>
    public interface ICapturedCollection :
        ICatalogCollection,
        IImportedImageConsumerCollection
    {
    }
}
