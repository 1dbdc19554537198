/*
 * Decides whether a catalog image can be used, edited or processed. An image counts as available
 * when its file is present or, when offline, when a proxy exists. Writability follows the same
 * file-or-proxy rule, is passed into the image's own editable and package checks, and also gates
 * disk processing.
 */
using ALLATO.ImageCoreWrapper.ImageCore;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    internal sealed class CatalogImageAvailabilityChecker : ICoreImageAvailabilityChecker
    {
        public bool IsImageEditable(ICoreImage argImage, ALLATO.Common.ImageCore.FilteredFileTypes argFilter)
        {
            if (argImage is null)
                return false;

            // The image decides editability itself; this checker supplies only whether it is
            // writable.
            return argImage.IsImageEditable(argFilter, IsImageWritable(argImage));
        }

        public bool IsImageAvailable(ICoreImage argImage)
        {
            if (argImage is null)
                return false;

            if (argImage.IsFileAvailable)
                return true;

            // An offline image with a proxy still counts, so available means a file or a proxy is
            // present.
            if (IsImageOfflineAndProcessable(argImage))
                return true;

            return false;
        }

        /// <summary>
        /// A null image counts as offline.
        /// </summary>
        public bool IsImageOffline(ICoreImage argImage) =>
            !(argImage?.IsFileAvailable ?? false);

        public bool IsImagePackageProcessable(ICoreImage argImage) =>
            argImage.IsImagePackageProcessable(IsImageWritable(argImage));

        private bool IsImageOfflineAndProcessable(ICoreImage argImage)
        {
            if (argImage is null)
                return false;

            return !argImage.IsFileAvailable && argImage.ProxyExists;
        }

        /// <summary>
        /// Null returns false before the image's own check runs, and writability is tested last.
        /// </summary>
        public bool IsImageProcessableToDisk(
            ICoreImage argImage,
            ALLATO.Common.ImageCore.FilteredFileTypes argFilter,
            DeveloperQuality argRequiredQuality = DeveloperQuality.High) =>
            argImage is not null
            && argImage.IsProcessableToDisk(argFilter, argRequiredQuality)
            && IsImageWritable(argImage);

        public bool IsImageWritable(ICoreImage argImage)
        {
            // Only an image with neither a file nor a proxy is unwritable.
            if (!argImage.IsFileAvailable && !argImage.ProxyExists)
                return false;

            return true;
        }
    }
}
