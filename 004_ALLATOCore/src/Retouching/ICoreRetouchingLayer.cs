/*
 * Declares one retouching layer for a face. Each adjustment is a nullable property, so any of them
 * may be absent. Most features repeat one shape: a mask UUID, a RectangleF mask crop and one or
 * more float amounts. The layer names grouped actions through BeginGroupedAction and
 * EndGroupedAction. It is bound to a parent variant and an undo manager through
 * UpdateOwningVariantInformation. Masks are assigned by type, from either a segmentation handle or
 * a local-adjustments handle with its crop, and are read back by type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ImgCore;
using ALLATO.Common;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.LocalAdjustments;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching
{
	public interface ICoreRetouchingLayer : IPropertySet, IReadOnlyPropertySet, INotifyPropertyChanged
	{
		/// <summary>
		/// Starts a named grouped action, and EndGroupedAction is its counterpart.
		/// </summary>
		void BeginGroupedAction(string argName);

		void EndGroupedAction();

		/// <summary>
		/// RowID is nullable, so a layer may lack one.
		/// </summary>
		long? RowID { get; set; }

		McRetouchingFace? Face { get; set; }

		/// <summary>
		/// Blemish, dark circles, face sculpting, skin evening and teeth whitening each pair a mask
		/// UUID with a crop rectangle.
		/// </summary>
		Guid? BlemishRemovalMaskUUID { get; set; }

		RectangleF? BlemishRemovalMaskCrop { get; set; }

		float? RetouchingOpacity { get; set; }

		float? BlemishRemovalAmount { get; set; }

		Guid? DarkCirclesReductionMaskUUID { get; set; }

		RectangleF? DarkCirclesReductionMaskCrop { get; set; }

		float? DarkCirclesReductionAmount { get; set; }

		Guid? FaceSculptingMaskUUID { get; set; }

		RectangleF? FaceSculptingMaskCrop { get; set; }

		// -1.0f is body face sculpt, +1.0f slim face sculpt
		float? FaceSculptingContouring { get; set; }

		Guid? SkinEveningMaskUUID { get; set; }

		RectangleF? SkinEveningMaskCrop { get; set; }

		float? SkinEveningAmount { get; set; }

		float? SkinEveningTexture { get; set; }

		Guid? BodySkinEveningMaskUUID { get; set; }

		RectangleF? BodySkinEveningMaskCrop { get; set; }

		float? BodySkinEveningAmount { get; set; }

		float? BodySkinEveningTexture { get; set; }

		/// <summary>
		/// These two nullable flags choose whether the neck is included for blemish and for even
		/// skin.
		/// </summary>
		bool? IncludeNeckForBlemish { get; set; }

		bool? IncludeNeckForEvenSkin { get; set; }

		Guid? TeethWhiteningMaskUUID { get; set; }

		RectangleF? TeethWhiteningMaskCrop { get; set; }

		float? TeethWhiteningDesaturation { get; set; }

		float? TeethWhiteningBrightness { get; set; }

		/// <summary>
		/// Eye brightening keeps a separate mask, crop and amount for the iris and the sclera of
		/// each eye, plus combined amounts for both eyes.
		/// </summary>
		Guid? EyeBrightLeftIrisMaskUUID { get; set; }

		RectangleF? EyeBrightLeftIrisMaskCrop { get; set; }

		float? EyeBrightLeftIrisAmount { get; set; }

		Guid? EyeBrightLeftScleraMaskUUID { get; set; }

		RectangleF? EyeBrightLeftScleraMaskCrop { get; set; }

		float? EyeBrightLeftScleraAmount { get; set; }

		Guid? EyeBrightRightIrisMaskUUID { get; set; }

		RectangleF? EyeBrightRightIrisMaskCrop { get; set; }

		float? EyeBrightRightIrisAmount { get; set; }

		Guid? EyeBrightRightScleraMaskUUID { get; set; }

		RectangleF? EyeBrightRightScleraMaskCrop { get; set; }

		float? EyeBrightRightScleraAmount { get; set; }

		float? EyeBrightBothIrisAmount { get; set; }

		float? EyeBrightBothScleraAmount { get; set; }

		float? StrayHairRemovalInnerAmount { get; set; }

		float? StrayHairRemovalOuterAmount { get; set; }

		/// <summary>
		/// Skin tone comes in all, face and body sets, each with temperature, tint, saturation,
		/// lightness and a uniformity amount.
		/// </summary>
		float? AllSkinToneTemperature { get; set; }

		float? AllSkinToneTint { get; set; }

		float? AllSkinToneSaturation { get; set; }

		float? AllSkinToneLightness { get; set; }

		float? AllSkinToneUniformityAmount { get; set; }

		/// <summary>
		/// Of those sets, only the all-skin set carries a uniformity chroma color and a default for
		/// it.
		/// </summary>
		ColorRGB? AllSkinToneUniformityChroma { get; set; }

		ColorRGB? AllSkinToneUniformityChromaDefault { get; set; }

		float? FaceSkinToneTemperature { get; set; }

		float? FaceSkinToneTint { get; set; }

		float? FaceSkinToneSaturation { get; set; }

		float? FaceSkinToneLightness { get; set; }

		float? FaceSkinToneUniformityAmount { get; set; }

		float? BodySkinToneTemperature { get; set; }

		float? BodySkinToneTint { get; set; }

		float? BodySkinToneSaturation { get; set; }

		float? BodySkinToneLightness { get; set; }

		float? BodySkinToneUniformityAmount { get; set; }

		/// <summary>
		/// The face and body skin tone sets have crop rectangles but no mask UUID among these
		/// members.
		/// </summary>
		RectangleF? FaceSkinToneMaskCrop { get; set; }

		RectangleF? BodySkinToneMaskCrop { get; set; }

		ICoreVariant ParentVariant { get; }

		void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, IUndoManager argUndoManager);

		IC_Result AssignMask(IC_RetouchingMaskType argMaskType, SegmentationMaskHandle argMaskHandle);

		/// <summary>
		/// argReportAnalytics defaults to true, so callers must pass false to skip reporting.
		/// </summary>
		IC_Result AssignMask(IC_RetouchingMaskType argMaskType, LocalAdjustmentsMaskHandle argMask,
			RectangleF argMaskCrop, bool argReportAnalytics = true);

		LocalAdjustmentsMask GetMaskWithType(IC_RetouchingMaskType argMaskType);

		/// <summary>
		/// The result is nullable, so a mask type may have no crop.
		/// </summary>
		RectangleF? GetMaskCropWithType(IC_RetouchingMaskType argMaskType);

		/// <summary>
		/// Four masks are also exposed directly as LocalAdjustmentsMask properties.
		/// </summary>
		LocalAdjustmentsMask BlemishMask { get; set; }

		LocalAdjustmentsMask DarkCirclesMask { get; set; }

		LocalAdjustmentsMask FaceSculptingMask { get; set; }

		LocalAdjustmentsMask SkinEveningMask { get; set; }
	}
}
