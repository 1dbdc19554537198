using System.Drawing;

using ImgCore;

using ALLATO.Core.LocalAdjustments;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Core.Retouching
{
	public static class RetouchingLayerCollectionExtensions
	{
		private static readonly IUserAnalyticsMonitor s_userAnalyticsMonitor = new UserAnalyticsMonitorInstance();

		/// <summary>
		/// Returns -1 when there is no usable layer: null or empty collection, or several layers
		/// with no valid selection.
		/// </summary>
		public static int GetEditableLayerIndex(this IRetouchingLayerCollection? argLayers)
		{
			// Empty collection
			if (argLayers is null || argLayers.Count == 0)
			{
				return -1;
			}
			// Only one layer => this is the layer to take
			if (argLayers.Count == 1)
			{
				return 0;
			}
			// Multiple faces => return the selected layer
			int selectedIndex = argLayers.SelectedLayerIndex;
			// Faces but no selected layer => this is an error
			if (selectedIndex < 0 || selectedIndex >= argLayers.Count)
			{
				return -1;
			}
			// Return the selected layer
			else
			{
				return selectedIndex;
			}
		}

		/// <summary>
		/// This method retrieve the editable layer of <paramref name="argVariant"/> :
		///	- If the current variant only has one layer, this is this layer that will be used
		///	- If the currant variant has multiple layers, then this is the selected layer that will be used
		/// </summary>
		/// <param name="argVariant"></param>
		/// <returns>The editable layer if it exists</returns>
		private static ICoreRetouchingLayer? GetEditableLayer(ICoreVariant argVariant)
		{
			int layerIndex = argVariant.RetouchingLayers.GetEditableLayerIndex();
			return layerIndex >= 0 ? argVariant.RetouchingLayers[layerIndex] : null;
		}

		/// <summary>
		/// This method retrieve the editable layer mask of layer collection of <paramref name="argLayers"/> :
		///	- If the current collection only has one layer, the mask of the first (and only) layer will be retrieved
		///	- If the currant collection has multiple layers, then the mask of the selected layer will be retrieved
		/// </summary>
		/// <param name="argLayers"></param>
		/// <param name="argMaskType">The mask type of the returned mask</param>
		/// <returns>The editable layer mask if it exists</returns>
		public static LocalAdjustmentsMask? GetEditableLayerMask(this IRetouchingLayerCollection? argLayers, IC_RetouchingMaskType argMaskType)
		{
			int layerIndex = argLayers.GetEditableLayerIndex();
			// The null-forgiving operator holds because a non-negative index implies a non-null
			// collection.
			return layerIndex >= 0 ? argLayers![layerIndex].GetMaskWithType(argMaskType) : null;
		}

		/// <summary>
		/// This method enables the mask of type <paramref name="argMaskType"/> of the editable layer defined by
		/// the current collection on the full image if it was out of it :
		///   - if the current variant only has one layer, the mask of the first (and only) layer will be enabled on the full image
		///   - if the currant variant has multiple layers, then the mask of the selected layer will be enabled on the full image.
		///   At this point, we assume the <paramref name="argMaskType"/> variant is either SkinTone or EveningShot
		///   
		/// ** Once per current image and type, the method will report the event to fabric to keep track of the fact that
		///    the user tried to modify the mask
		/// </summary>
		/// <param name="argVariant"></param>
		/// <param name="argMaskType"></param>
		public static void ExpandEditableRetouchingMaskCropToFullImage(this ICoreVariant argVariant, IC_RetouchingMaskType argMaskType)
		{
			ICoreRetouchingLayer? layer = GetEditableLayer(argVariant);
			if (layer is null)
			{
				return;
			}

			// Get the current crop of the mask and the full image rectangle 
			var maskCrop = layer.GetMaskCropWithType(argMaskType);
			var fullImageCrop = GetFullImageCrop(argVariant);

			// If the mask already covers the full image, then nothing to do
			if (maskCrop.HasValue && maskCrop.Value == fullImageCrop)
			{
				return;
			}

			// At this point, the user will modify the mask for the first time, get analytics for this event
			argVariant.ReportRetouchingMaskModifiedIfFirstTime(argMaskType);

			// Expand the mask crop to the full image area
			if (argMaskType == IC_RetouchingMaskType.FaceSkinTone)
			{
				layer.FaceSkinToneMaskCrop = fullImageCrop;
			}
			else if (argMaskType == IC_RetouchingMaskType.BodySkinTone)
			{
				layer.BodySkinToneMaskCrop = fullImageCrop;
			}
			else if (argMaskType == IC_RetouchingMaskType.BodySkinEvening)
			{
				layer.BodySkinEveningMaskCrop = fullImageCrop;
			}
		}

		private static RectangleF GetFullImageCrop(ICoreVariant argVariant)
		{
			// The full-image crop starts at the origin and spans the image size, e.g. 4000x3000
			// gives (0, 0, 4000, 3000).
			var size = argVariant.CoreImage.ImageDimensions;
			return new RectangleF(0, 0, size.Width, size.Height);
		}

		public static void ReportRetouchingMaskModifiedIfFirstTime(this ICoreVariant argVariant, IC_RetouchingMaskType argMaskType)
		{
			ICoreRetouchingLayer? layer = GetEditableLayer(argVariant);
			if (layer is null)
			{
				return;
			}

			var layerCrop = layer.GetMaskCropWithType(argMaskType);
			// Skips the report once the crop already covers the full image, so it is sent only
			// before the first expansion.
			if (layerCrop.HasValue && layerCrop.Value == GetFullImageCrop(argVariant))
			{
				return;
			}

			RetouchingAnalyticsReporter.ReportMaskModified(s_userAnalyticsMonitor, argMaskType);
		}
	}
}
