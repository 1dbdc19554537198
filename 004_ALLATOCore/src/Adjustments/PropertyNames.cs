namespace ALLATO.Core
{
    /// <summary>
    /// Names of the variant properties the clipboard entries copy as a group, as the core variant
    /// declares them.
    /// </summary>
    public static class PropertyNames
    {
        public const string WhiteBalance = nameof(ICoreVariant.WhiteBalance);
        public const string Annotations = nameof(ICoreVariant.Annotations);
        public const string ChromaticAberrationEnabled = nameof(ICoreVariant.ChromaticAberrationEnabled);
        public const string ChromaticAberrationCustom = nameof(ICoreVariant.ChromaticAberrationCustom);
        public const string ChromaticAberrationLens = nameof(ICoreVariant.ChromaticAberrationLens);
        public const string ChromaticAberrationOrigin = nameof(ICoreVariant.ChromaticAberrationOrigin);
        public const string ChromaticAberrationCustomName = nameof(ICoreVariant.ChromaticAberrationCustomName);
    }
}
