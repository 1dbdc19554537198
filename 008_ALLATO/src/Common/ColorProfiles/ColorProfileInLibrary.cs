namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// A color profile file held by the color profile library: its metadata and where the file is.
    /// </summary>
    public class ColorProfileInLibrary : ColorProfileMetadata
    {
        public ColorProfileInLibrary(string argFullPath, string argFilePathInLibrary, string argDisplayName, bool argIsLocal, string argProductId)
            : base(argFilePathInLibrary, argDisplayName, argIsLocal, argProductId)
        {
            FullPath = argFullPath;
        }

        /// <summary>
        /// Gets the full path of the profile file.
        /// </summary>
        public string FullPath { get; }
    }
}
