namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A point of the model's settings (mask gradient points, lens centre and shift); it compares
    /// by value.
    /// </summary>
    public readonly struct ImmutablePoint
    {
        public ImmutablePoint(float argX, float argY)
        {
            X = argX;
            Y = argY;
        }

        public float X { get; }

        public float Y { get; }

        public override string ToString()
        {
            return X + ";" + Y;
        }
    }
}
