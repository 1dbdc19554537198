namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A keyword library whose keywords an output recipe writes into the exported file's metadata.
    /// </summary>
    public sealed class MetadataKeywordLibraryEntry
    {
        public MetadataKeywordLibraryEntry(string argId, string argName)
        {
            Id = argId;
            Name = argName;
        }

        public string Id { get; }

        public string Name { get; }
    }
}
