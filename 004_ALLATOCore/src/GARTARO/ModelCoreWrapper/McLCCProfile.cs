namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A lens cast calibration (LCC) side car held in memory: its bytes and the name it is shown
    /// and stored under.
    /// </summary>
    public sealed class McLCCProfile
    {
        public readonly byte[] rawData;

        public readonly string displayName;

        public McLCCProfile(byte[] argRawData, string argDisplayName)
        {
            rawData = argRawData;
            displayName = argDisplayName;
        }

        public bool Empty => rawData == null || rawData.Length == 0;
    }
}
