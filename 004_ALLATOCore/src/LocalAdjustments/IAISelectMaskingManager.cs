/*
 * Drives AI segmentation for image variants and turns the result into masks. Each point or
 * rectangle method takes the variant, raw-image coordinates, the crop center and rectangle, and a
 * CancellationTokenSource for cancelling the asynchronous work. Preview methods return a
 * BitmapSource, while the segment-and-create methods return a plain Task and take a message bus.
 * Subject, background and skin masks come back as nullable handles.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;

using ImgCore;

using ALLATO.Framework.Collections;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.CoordinateSystem;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IAISelectMaskingManager : INotifyPropertyChanged
	{
		/// <summary>
		/// Both trackers hold variants in thread-safe collections, a list and a hash set, so they
		/// can be read while the asynchronous methods below run.
		/// </summary>
		ThreadSafeList<ICoreVariant> IsCreatingSegmentation { get; }

		ThreadSafeHashSet<ICoreVariant> IsResolutionTooLow { get; }

		void StopAISelectAndNotifyUser();

		/// <summary>
		/// The result is nullable, so callers must check it before use.
		/// </summary>
		Task<AiCore.AutoMasking?> CreateSegmentationIfNeeded(ICoreVariant argVariant, RawCoordinate argCropCenter, RectangleF argCropRectangle, CancellationTokenSource argCancel);
		Task<BitmapSource> CreateMaskPreviewBitmap(ICoreVariant argVariant, RawCoordinate argRawPoint, RawCoordinate argCropCenter, RectangleF argCropRectangle, bool argErase, bool argConfirmingPreview, CancellationTokenSource argCancel);
		Task<BitmapSource> CreateMaskPreviewBitmapFromRectangle(ICoreVariant argVariant, RawCoordinate argFirstPoint, RawCoordinate argSecondPoint, RawCoordinate argCropCenter, RectangleF argCropRectangle, bool argErase, bool argConfirmingPreview, CancellationTokenSource argCancel);
		/// <summary>
		/// In both segment methods the optional retouching target defaults to null.
		/// </summary>
		Task SegmentAtPointAndCreateMask(ICoreVariant argVariant, bool argErase, RawCoordinate argRawPoint, RawCoordinate argCropCenter, RectangleF argCropRectangle, IMessageBus argGlobalBus, CancellationTokenSource argCancel, IC_RetouchingMaskType? argRetouchingTarget = null);
		Task SegmentAtRectangleAndCreateMask(ICoreVariant argVariant, bool argErase, RawCoordinate argFirstPoint, RawCoordinate argSecondPoint, RawCoordinate argCropCenter, RectangleF argCropRectangle, IMessageBus argGlobalBus, CancellationTokenSource argCancel, IC_RetouchingMaskType? argRetouchingTarget = null);

		Task<LocalAdjustmentsMaskHandle?> CreateSubjectMask(ICoreVariant argVariant);
		Task<LocalAdjustmentsMaskHandle?> CreateBackgroundMask(ICoreVariant argVariant);
		Task<LocalAdjustmentsMaskHandle?> CreateSkinMask(ICoreVariant argVariant, LocalAdjustmentsMask.SkinMaskType argSkinMaskType);
		/// <summary>
		/// Unlike the three methods above it, this runs synchronously; with no mask-type arguments
		/// it builds a Subject handle with the default skin mask type.
		/// </summary>
		LocalAdjustmentsMaskHandle? CreateAIMaskHandle(ICoreVariant argVariant, LocalAdjustmentsMask.GeneratedMaskContentsType argMaskType = LocalAdjustmentsMask.GeneratedMaskContentsType.Subject, LocalAdjustmentsMask.SkinMaskType argSkinMaskType = default);

		bool ScheduleMaskRecalculationWhenProxyIsReady(ICoreVariant argVariant, bool argRegenerateAiMasks, CoreLocalAdjustmentsLayer argTargetLayer);
	}
}
