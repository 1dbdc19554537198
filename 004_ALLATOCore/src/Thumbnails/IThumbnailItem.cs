using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Thumbnails
{
    /// <summary>
    /// One thumbnail in a browser. Variant may be null while VariantID still holds a value.
    /// </summary>
    public interface IThumbnailItem
    {
        [CanBeNull]
        IVariant Variant { get; }

        long? VariantID { get; }

        CachedThumbHandleAndVersionNumber CacheID { get; set; }

        /// <summary>
        /// Used to prevent us from trying to generate the same thumbnail over and over again.
        /// 
        /// This should be set to the current CacheThumb version number of the IThumbnailItem item when we fail to generate a
        /// thumb for a specific image (i.e. a low-res movie file).
        /// </summary>
        [CanBeNull]
        CachedThumbHandleAndVersionNumber.VersionInfo ThumbnailUnprocessableInVersion { get; set; }

        /// <summary>
        /// For thumbnail generation tasks:
        /// Because of CO-6549: Thumb Generation needs to know the monitor profile that was active
        /// when assigned the thumb generation task. Monitor Profile might be changed later and
        /// if the renderer (z_image or thumb service) takes a long time to process the actual
        /// render task , we need a way to cancel the results since the colors are no longer valid.
        /// We then need to re-queue the premature thumb job because the user still wants the proper colors.
        /// </summary>
        string MonitorColorProfile { get; }

        IBriviVelDocument Document { get; }

        /// <summary>
        /// argHighPriority asks for this image's thumbnail to be updated ahead of others.
        /// </summary>
        void UpdateImage(bool argHighPriority);
    }

    /// <summary>
    /// Failed is the first member and therefore has the value 0.
    /// </summary>
    public enum ProcessThumbnailTaskResult
    {
        Failed,
        CreatedMovieThumb,
        CreatedBrandNewBestQualityThumb,
        CreatedBrandNewLowQualityThumb,
        LoadedFromDiskCache
    }
}
