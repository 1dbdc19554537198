namespace ALLATO.ImageCoreWrapper.MultiImaging;

/// <summary>
/// The panorama stitcher failed or was cancelled.
/// </summary>
public class PanoramaStitchingException : Exception
{
    public enum ExceptionType
    {
        UnknownNativeError,
        Cancelled
    }

    public PanoramaStitchingException(ExceptionType argType)
        : base($"Panorama stitching failed: {argType}")
    {
        Type = argType;
    }

    public ExceptionType Type { get; }
}
