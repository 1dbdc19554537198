namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The crop the camera recorded in the raw file, kept by the model as a layer value; the
    /// callers only store it and read it back.
    /// </summary>
    public sealed class CameraRawCropRectangle
    {
    }
}
