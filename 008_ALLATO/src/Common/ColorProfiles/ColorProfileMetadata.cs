namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// The metadata of a color profile in the color profile library, as a variant reports it for
    /// the profile assigned to it.
    /// </summary>
    public class ColorProfileMetadata : IColorProfileMetadata
    {
        public ColorProfileMetadata(string argFilePathInLibrary, string argDisplayName, bool argIsLocal, string argProductId)
        {
            FilePathInLibrary = argFilePathInLibrary;
            DisplayName = argDisplayName;
            IsLocal = argIsLocal;
            ProductId = argProductId;
        }

        public string FilePathInLibrary { get; }

        public string DisplayName { get; }

        public bool IsLocal { get; }

        public string ProductId { get; }

        public string FileName => System.IO.Path.GetFileName(FilePathInLibrary);
    }
}
