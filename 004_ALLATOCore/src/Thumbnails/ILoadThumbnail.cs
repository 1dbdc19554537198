using System;
using System.Collections.Generic;
using System.ComponentModel;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Thumbnails
{
	/// <summary>
	/// Thumbnail cache access for the UI; dispose it when done.
	/// </summary>
	public interface ILoadThumbnail : INotifyPropertyChanged, IDisposable
	{
		int DesiredThumbnailSize { get; }

		/// <summary>
		/// The cache capacity is a uint, so it cannot be negative.
		/// </summary>
		uint MaxNumberOfItemsInTheCache { get; }

		// TryGetCachedThumb is called directly from the UI thread, so should
		// be very quick, but don't have to return a thumb so the UI can be forced to call into 
		// UpdateImage to update the thumb if necessary...
		InMemoryThumbnailCache.ThreadSafeThumbnail TryGetCachedThumb(
			CachedThumbHandleAndVersionNumber.ThumbnailCacheHandle argThumbnailCacheHandle, string argDesiredProfile,
			bool argShowInCanvasMode);

		/// <summary>
		/// Overload that looks the thumbnail up by variant instead of by cache handle.
		/// </summary>
		InMemoryThumbnailCache.ThreadSafeThumbnail TryGetCachedThumb(ICoreVariant argVariant,
			string argDesiredProfile, bool argShowInCanvasMode);

		/// <summary>
		/// Both lists may be null. argOwner identifies which caller the visible set belongs to.
		/// </summary>
		void SetListOfVisibleDesignVariants(object argOwner, [CanBeNull] IReadOnlyList<IThumbnailItem> argListOfVariants,
			[CanBeNull] IReadOnlyList<IThumbnailItem> argAlmostVisibleVariants);

		void DesignVariantLookUpdated(IThumbnailItem argDv);

		void SettingAffectingOverlaysUpdated(ApplicationSettingsTypes argSetting);
	}
}
