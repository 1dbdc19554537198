/*
 * A read-only result of a thumbnail processing task. It holds the outcome, the sRGB bitmap, the
 * process counters, the crop and the quality that InMemoryThumbnailCache.AddToCache stores.
 */
using System.Drawing;

namespace ALLATO.Core.Thumbnails
{
	public readonly struct ProcessedThumbnailTask
	{
		/// <summary>
		/// The shared failed result has no bitmap or counters, an empty crop and embedded quality.
		/// </summary>
		public static ProcessedThumbnailTask Empty { get; } = new ProcessedThumbnailTask
		(
			ProcessThumbnailTaskResult.Failed,
			null,
			null,
			Rectangle.Empty,
			CachedThumbHandleAndVersionNumber.ThumbnailQualitiesEnum.embedded
		);

		public ProcessedThumbnailTask(ProcessThumbnailTaskResult argResult, Bitmap argSrgbData, VariantSettings.ProcessCounters argProcessCounters, Rectangle argCrop, CachedThumbHandleAndVersionNumber.ThumbnailQualitiesEnum argQuality)
		{
			Result          = argResult;
			SrgbData        = argSrgbData;
			ProcessCounters = argProcessCounters;
			Crop            = argCrop;
			Quality         = argQuality;
		}

		public readonly ProcessThumbnailTaskResult Result;
		public readonly Bitmap SrgbData;
		public readonly VariantSettings.ProcessCounters ProcessCounters;
		public readonly Rectangle Crop;
		public readonly CachedThumbHandleAndVersionNumber.ThumbnailQualitiesEnum Quality;
	}
}
