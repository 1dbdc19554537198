namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Where an output recipe's files go: the document's output folder, the image's own folder or
    /// the recipe's custom root folder.
    /// </summary>
    public enum DestinationRootFolder
    {
        OutputFolder,
        ImageFolder,
        CustomPath
    }
}
