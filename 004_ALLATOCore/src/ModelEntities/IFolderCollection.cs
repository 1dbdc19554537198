namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A session collection that shows the images of one disk folder, such as the capture,
    /// output, selects and trash folders.
    /// </summary>
    public interface IFolderCollection :
        IFolderCollectionBase
    {
    }
}
