/*
 * Decides whether a session image can be shown, edited or processed, or is offline, by combining
 * file availability, cloud collection membership and settings-file writability. IsImageWritable is
 * the shared rule that the edit and processing checks pass to the image's own methods.
 */
using ALLATO.Core.Sync.Interfaces;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	internal sealed class SessionImageAvailabilityChecker
	{
		public bool IsImageAvailable(ICoreImage argImage)
		{
			if (argImage == null)
			{
				return false;
			}
			// A missing file still counts as available when the image belongs to a cloud
			// collection and has a proxy.
			if (!argImage.IsFileAvailable)
			{
				return ((ICloudSyncCoreImage)argImage).BelongsToAtLeastOneCloudCollection && argImage.ProxyExists;
			}
			return true;
		}

		public bool IsImageEditable(ICoreImage argImage, FilteredFileTypes argFilter)
		{
			if (argImage == null)
			{
				return false;
			}
			return argImage.IsImageEditable(argFilter, IsImageWritable(argImage));
		}

		/// <summary>
		/// An image is offline only when it is in at least one cloud collection and its file is not
		/// available. Images outside cloud collections never count as offline.
		/// </summary>
		public bool IsImageOffline(ICoreImage argImage)
		{
			if (argImage == null || !((ICloudSyncCoreImage)argImage).BelongsToAtLeastOneCloudCollection)
			{
				return false;
			}
			ICoreImage obj = argImage;
			return !(obj?.IsFileAvailable ?? false);
		}

		public bool IsImagePackageProcessable(ICoreImage argImage)
		{
			return argImage.IsImagePackageProcessable(IsImageWritable(argImage));
		}

		/// <summary>
		/// Writability is checked only after the image reports it can be processed at the required
		/// quality, which defaults to High.
		/// </summary>
		public bool IsImageProcessableToDisk(ICoreImage argImage, FilteredFileTypes argFilter, DeveloperQuality argRequiredQuality = DeveloperQuality.High)
		{
			if (argImage != null && argImage.IsProcessableToDisk(argFilter, argRequiredQuality))
			{
				return IsImageWritable(argImage);
			}
			return false;
		}

		/// <summary>
		/// Requires a writable settings file plus either a file in a valid parent folder or cloud
		/// membership. For example, a cloud image whose file is missing can still be writable.
		/// </summary>
		internal bool IsImageWritable(ICoreImage argImage)
		{
			bool isFileInValidFolder = argImage.IsFileAvailable && argImage.ImageFileNode?.Parent != null && !argImage.ImageFileNode.Parent.IsInvalid;
			if (!isFileInValidFolder && !((ICloudSyncCoreImage)argImage).BelongsToAtLeastOneCloudCollection)
			{
				return false;
			}
			return argImage.IsSettingsFileWritable;
		}
	}
}
