namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Processing engine of a variant, as the model knows it. Release engines use their version
    /// times 100 and debug engines 1 to 9, like the image library's ProcessingEngine; the named
    /// values are the engine generations that adjustments require as a minimum.
    /// </summary>
    public enum CoProcessingEngine
    {
        engine1 = 1,
        engine2 = 2,
        engine3 = 3,
        engine4 = 4,
        engine5 = 5,
        engine6 = 6,
        engine7 = 7,
        engine8 = 8,
        engine9 = 9,
        engine600 = 600,
        engine700 = 700,
        engine800 = 800,
        engine900 = 900,
        engine1000 = 1000,
        engine1100 = 1100,
        engine1200 = 1200,
        current = 1300,
        engine2400 = 2400,

        Ice = engine700,
        Apex = engine800,
        Engine8 = engine800,
        Apex100 = engine1000,
        Apex110 = engine1100
    }
}
