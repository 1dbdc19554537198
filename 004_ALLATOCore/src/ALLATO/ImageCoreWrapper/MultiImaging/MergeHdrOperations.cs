using ALLATO.Core.DestinationProcessing;
using ALLATO.ImageCoreWrapper.ImageCore;

namespace ALLATO.ImageCoreWrapper.MultiImaging;

/// <summary>
/// The engine's HDR stack: the input images with their lens settings, added one by one, then
/// merged into a file. Merging the pixels is the image engine's own work, which its stand-in
/// does not do: <see cref="DoHdrMerge"/> reports that no file was made.
/// </summary>
public static class MergeHdrOperations
{
    private static readonly object s_lock = new object();
    private static readonly List<(IImageCoreImage Image, MultiImageLensSettings LensSettings)> s_images = new();
    private static bool s_cancelled;

    /// <summary>
    /// False once the merge was cancelled: the image is not added.
    /// </summary>
    public static bool AddImage(IImageCoreImage argImage, MultiImageLensSettings argLensSettings)
    {
        lock (s_lock)
        {
            if (s_cancelled)
                return false;
            s_images.Add((argImage, argLensSettings));
            return true;
        }
    }

    public static void CancelHdr()
    {
        lock (s_lock)
        {
            s_cancelled = true;
        }
    }

    /// <summary>
    /// Empties the stack and ends a cancel, ready for the next merge.
    /// </summary>
    public static void ClearAddedImages()
    {
        lock (s_lock)
        {
            s_images.Clear();
            s_cancelled = false;
        }
    }

    public static bool DoHdrMerge(HdrMergeSettings argSettings, ICProcessSettings argThumbnailProcessSettings, string argOutputFilePath)
    {
        lock (s_lock)
        {
            if (s_images.Count < 2)
                throw new MergeHdrException(MergeHdrException.ExceptionType.tooFewImagesToMerge, $"{s_images.Count} image(s) to merge");
            return false;
        }
    }
}
