namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The contents of a side car handed to the model: either its bytes, or the path of a bundled
    /// profile that the model reads itself.
    /// </summary>
    public sealed class McBuffer
    {
        public readonly byte[] rawData;

        public readonly string path;

        public McBuffer(byte[] argRawData)
        {
            rawData = argRawData;
        }

        public McBuffer(string argPath)
        {
            path = argPath;
        }
    }
}
