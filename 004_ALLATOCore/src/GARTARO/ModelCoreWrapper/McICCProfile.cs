namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// An ICC colour profile side car held in memory: its bytes, the name it is shown and stored
    /// under, and whether it belongs to the image (local) rather than to the bundled profiles.
    /// </summary>
    public sealed class McICCProfile
    {
        public readonly byte[] rawData;

        public readonly string displayName;

        public readonly bool isLocal;

        public McICCProfile(byte[] argRawData, string argDisplayName, bool argIsLocal)
        {
            rawData = argRawData;
            displayName = argDisplayName;
            isLocal = argIsLocal;
        }

        public bool Empty => rawData == null || rawData.Length == 0;

        /// <summary>
        /// A bundled profile is stored under its path in the colour profile library.
        /// </summary>
        public string FilePathInLibrary => displayName;
    }
}
