namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A colour of the model's settings as three floats; it compares by value.
    /// </summary>
    public readonly struct McRGB32F
    {
        public McRGB32F(float argR, float argG, float argB)
        {
            R = argR;
            G = argG;
            B = argB;
        }

        public float R { get; }

        public float G { get; }

        public float B { get; }
    }
}
