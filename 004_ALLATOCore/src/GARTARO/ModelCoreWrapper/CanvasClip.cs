namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// How distorted corners are handled by the crop.
    /// </summary>
    public enum CanvasClip
    {
        UseFast,
        UseLargestCropArea,
        UsePointOfView
    }
}
