namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The kind of multi-shot sequence an image belongs to, as the camera wrote it. The numbers
    /// are the image engine's (enMultiShotType); an image outside any sequence reads -1.
    /// </summary>
    public enum McMultiShotType
    {
        ShutterTimeBracketing,
        ApertureBracketing,
        IsoBracketing,
        HyperFocalShot,
        TimeLapse,
        HighDynamicRange,
        FocusStacking,
    }
}
