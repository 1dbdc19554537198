/*
 * Extension checks that decide whether an image can be processed or edited. Both need the caller's
 * writable flag to be true.
 */
using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.ModelEntities.Internals.Document;

internal static class ICoreImageExtensions
{
	internal static bool IsImagePackageProcessable(this ICoreImage argImage, bool argIsImageWritable)
	{
		if (!argImage.IsPackageFile)
		{
			return false;
		}
		// The non-short-circuit & means IsProcessableToDisk still runs when the image is not
		// writable.
		return argImage.IsProcessableToDisk(FilteredFileTypes.None, DeveloperQuality.High) & argIsImageWritable;
	}

	internal static bool IsImageEditable(this ICoreImage argImage, FilteredFileTypes argFilter, bool argIsImageWritable)
	{
		// The image must be uncorrupted, processable at Low or High quality, and IC-editable.
		return (!argImage.IsCorrupt && (argImage.IsProcessableToDisk(argFilter, DeveloperQuality.Low) || argImage.IsProcessableToDisk(argFilter, DeveloperQuality.High)) && argImage.IsICEditable) & argIsImageWritable;
	}
}
