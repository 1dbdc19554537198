namespace ALLATO.Core.Dehaze
{
    /// <summary>
    /// Names of the variant and layer properties the dehaze code reads and writes.
    /// </summary>
    public static class DehazePropertyNames
    {
        public const string DehazeAmount = "DehazeAmount";
        public const string DehazeColor = "DehazeColor";
        public const string CalculatedDehazeColor = "CalculatedDehazeColor";
        public const string DehazeLevelLow = "DehazeLevelLow";
        public const string DehazeLevelHigh = "DehazeLevelHigh";
    }
}
