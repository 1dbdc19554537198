using System.Windows;
using System.Windows.Media.Imaging;
using ALLATO.Core.DestinationProcessing;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.MultiImaging;

/// <summary>
/// Settings of a panorama preview.
/// </summary>
public class PreviewPanoramaMergeSettings
{
    public WarpType Warptype { get; set; }

    public Size MaxSize { get; set; }
}

/// <summary>
/// Settings of a panorama stitched to a file, with the XMP of the variant whose metadata it takes.
/// </summary>
public class ExportPanoramaMergeSettings
{
    public WarpType Warptype { get; set; }

    public Size MaxSize { get; set; }

    public string XmpSerializedVariantInfo { get; set; }
}

/// <summary>
/// The engine's panorama stitcher: the images added with their process settings, a status
/// callback, preview and stitch to file. A preview is the image engine's own work, which its
/// stand-in does not do: it fails with <see cref="PanoramaStitchingException"/>. A stitch to file
/// is the engine stand-in's <see cref="ImgCoreDll.IC_PanoramaProcessToFile"/>.
/// </summary>
public static class PanoramaStitcher
{
    private static readonly object s_lock = new object();
    private static readonly List<(ImageCoreImageHandle Image, ICProcessSettings Settings)> s_images = new();
    private static ICPStatusCallback s_statusCallback;
    private static bool s_cancelled;

    public static void AddImageToPanorama(ImageCoreImageHandle argImage, ICProcessSettings argSettings)
    {
        lock (s_lock)
        {
            s_images.Add((argImage, argSettings));
        }
    }

    public static void SetPanoramaStatusCallBack(ICPStatusCallback argCallback)
    {
        lock (s_lock)
        {
            s_statusCallback = argCallback;
        }
    }

    public static void GeneratePreview(PreviewPanoramaMergeSettings argSettings, ref IC_ProcessSettings argProcessSettings, out Size argEstimatedStitchSize, out BitmapSource argPreview)
    {
        argEstimatedStitchSize = Size.Empty;
        argPreview = null;
        lock (s_lock)
        {
            throw new PanoramaStitchingException(s_cancelled ? PanoramaStitchingException.ExceptionType.Cancelled : PanoramaStitchingException.ExceptionType.UnknownNativeError);
        }
    }

    /// <summary>
    /// False when the engine made no file; a cancel throws.
    /// </summary>
    public static bool ProcessPanoramaToFile(ExportPanoramaMergeSettings argSettings, ref IC_ProcessSettings argProcessSettings, string argOutputFilePath)
    {
        ImageCoreImageHandle[] images;
        ICPStatusCallback callback;
        lock (s_lock)
        {
            if (s_cancelled)
                throw new PanoramaStitchingException(PanoramaStitchingException.ExceptionType.Cancelled);
            images = s_images.Select(i => i.Image).ToArray();
            callback = s_statusCallback;
        }
        // Outside the lock, so a cancel can come in while the engine works.
        return ImgCoreDll.IC_PanoramaProcessToFile(images, (int)argSettings.MaxSize.Width, (int)argSettings.MaxSize.Height, argOutputFilePath, callback) == IC_Result.resOK;
    }

    /// <summary>
    /// Empties the image set and ends a cancel.
    /// </summary>
    public static void ClearPanorama()
    {
        lock (s_lock)
        {
            s_images.Clear();
            s_cancelled = false;
        }
    }

    public static void CancelPanorama()
    {
        lock (s_lock)
        {
            s_cancelled = true;
        }
    }
}
