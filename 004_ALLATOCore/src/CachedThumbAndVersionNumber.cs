/*
 * Pairs a cached thumbnail with the look version it was made for and the quality wanted. Exactly
 * one slot of Thumbnail is filled: the ImageCoreCachedThumb constructor sets ImageThumb and nulls
 * MovieThumb, while the Bitmap constructor does the opposite. The Bitmap form takes no quality
 * argument and always records processed.
 */
using ALLATO.Common.ImageCore;
using System.Drawing;

namespace ALLATO.Core
{
    public struct CachedThumbAndVersionNumber
    {
        public enum ThumbnailQualitiesEnum
        {
            processed,
            embedded
        }

        // If ImageThumb is non-null then that is the cached thumbnail. Otherwise,
        // MovieThumb is the bitmap.
        public readonly ALLATO.Common.ImageCore.ImageCoreCachedThumb.CachedThumbData Thumbnail;
        /// <summary>
        /// Version of the image look this thumbnail was rendered from, stored as given.
        /// </summary>
        public readonly long ThumbnailLookVersion;
        public readonly ThumbnailQualitiesEnum DesiredQuality;

        public CachedThumbAndVersionNumber(ImageCoreCachedThumb thumbnail, long thumbnailLookVersion, ThumbnailQualitiesEnum desiredQuality)
        {
            this.Thumbnail.ImageThumb = thumbnail;
            this.Thumbnail.MovieThumb = null;
            this.ThumbnailLookVersion = thumbnailLookVersion;
            this.DesiredQuality = desiredQuality;
        }
        public CachedThumbAndVersionNumber(Bitmap thumbnail, long thumbnailLookVersion)
        {
            this.Thumbnail.ImageThumb = null;
            this.Thumbnail.MovieThumb = thumbnail;
            this.ThumbnailLookVersion = thumbnailLookVersion;
            this.DesiredQuality = ThumbnailQualitiesEnum.processed;
        }
    }
}
