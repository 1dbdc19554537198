namespace ALLATO.ImageCoreWrapper.MultiImaging;

/// <summary>
/// An HDR merge, or one of its input images, failed; <see cref="Type"/> tells why.
/// </summary>
public class MergeHdrException : Exception
{
    public enum ExceptionType
    {
        inTrash,
        outputFolderUnwriteable,
        tooFewImagesToMerge,
        cannotCreateIImage,
        unableToCreateIImageCoreImage,
        unableToCreateInputParameters
    }

    public MergeHdrException(ExceptionType argType, string argMessage)
        : base(argMessage)
    {
        Type = argType;
    }

    public ExceptionType Type { get; }
}
