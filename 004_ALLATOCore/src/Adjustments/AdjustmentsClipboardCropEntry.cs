/*
 * Copies an unconstrained crop rectangle together with the source canvas size and raw image
 * dimensions, and refits the crop to a different image on paste. Copy maps the crop's center from
 * raw to canvas coordinates and records both sizes. transferCrop places that center at the same
 * fractional canvas position on the target and scales the size by the square root of the raw-area
 * ratio. It then limits the rectangle and maps the center back to raw coordinates. When either
 * stored size is empty, the crop is pasted unchanged.
 */
using ImgCore;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;
using System.Collections.Generic;
using System.Drawing;

namespace ALLATO.Core.Adjustments {
	public class AdjustmentsClipboardCropEntry : AdjustmentsClipboardEntry {
		private CropRectangle crop;
		private Size canvasSize;
		private Size imageDimensions;

		public AdjustmentsClipboardCropEntry() : base("CropRawUnconstrained") {
		}

		public override IEnumerable<string> AffectedProperties =>
			new[] { "CropRawUnconstrained" };

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
			DefaultCopy(argPs, "CropRawUnconstrained", out crop);
			// An empty crop marks the entry as default and skips the raw-to-canvas conversion
			// below.
			IsDefaultValue = crop.IsEmpty;
			VariantGeometryTransformer trans = null;
			if (argV != null) {
				trans = VariantGeometryTransformer.FromVariant(argV);
			}

			if (!crop.IsEmpty && trans != null) {
				//convert raw crop to canvas for copying
				var settings = trans.IcSettings;
				this.crop = new CropRectangle(
					ImageCore.Raw2Canvas(ref settings,
						crop.Center), crop.Size);
			}

			// Sizes come from the live variant when there is one. Otherwise they are read back
			// from the property set, where PasteToStylePropertySet stores them, so a crop saved
			// into a style can still be refit later.
			if (argV != null && trans != null) {
				canvasSize = trans.CanvasSize.ToSize();
				imageDimensions = argV.ImageDimensions;
			} else {
				argPs.TryGetValue("CanvasSize", out canvasSize);
				argPs.TryGetValue("ImageDimensions", out imageDimensions);
			}
		}


		public override void Copy(ICoreVariant argV) {
			this.crop = argV.CropRawUnconstrained;
			this.IsDefaultValue = argV.CropRawUnconstrained.IsEmpty;
			if (!crop.IsEmpty) {
				//convert raw crop to canvas for copying
				var settings = argV.GetICProcessSettings();
				this.crop = new CropRectangle(
					ImageCore.Raw2Canvas(ref settings,
						crop.Center), crop.Size);
			}
			var trans = VariantGeometryTransformer.FromVariant(argV);
			canvasSize = Size.Round(trans.CanvasSize);
			imageDimensions = argV.ImageDimensions;
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
			// The sizes are written only when known, because transferCrop treats an empty size as
			// "paste the crop unchanged".
			argTargetLayer.SetValue("CropRawUnconstrained", this.crop);
			if (this.canvasSize != Size.Empty) {
				argTargetLayer.SetValue("CanvasSize", this.canvasSize);
			}
			if (this.imageDimensions != Size.Empty) {
				argTargetLayer.SetValue("ImageDimensions", this.imageDimensions);
			}
		}

		/// <summary>
		/// The read-only variant supplies only the target geometry; the refit crop is written to
		/// the layer, not to the variant.
		/// </summary>
		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
			//the value of crop (this.crop) isn't used
			argTargetLayer.SetValue("CropRawUnconstrained", this.transferCrop(argReadOnlyVariant));
		}

		private CropRectangle transferCrop(ICoreVariant v) {
			// Without both source sizes there is nothing to scale by, so the stored crop is
			// returned with no scaling or coordinate conversion.
			if (this.canvasSize == Size.Empty || this.imageDimensions == Size.Empty) {
				return this.crop;
			}

			VariantGeometryTransformer t = VariantGeometryTransformer.FromVariant(v);
			CropRectangle cropNow = this.crop;

			SizeF stylesCanvasSize = this.canvasSize;
			SizeF destCanvasSize = t.CanvasSize.ToSize();

			//area
			float destinationRawImageArea = this.imageDimensions.Width * this.imageDimensions.Height;
			// The center is kept as a fraction of the source canvas. A center at (1500, 1000) on a
			// 3000×2000 canvas gives 0.5 and 0.5, which lands in the middle of any target canvas.
			float referenceFrac = cropNow.CenterX / stylesCanvasSize.Width;
			float referenceFrac2 = cropNow.CenterY / stylesCanvasSize.Height;

			//target image for destination X
			SizeF rawSize = v.ImageDimensions;

			//resize the crop rect based on the different in image dimensions and then position it
			//proportionally to the resized canvas
			float resizeImageFactor = (float)System.Math.Sqrt(rawSize.Width * rawSize.Height / destinationRawImageArea);
			// Scaling by the square root of the raw-area ratio keeps the crop's share of the image
			// area. A 24 MP source and a 6 MP target give sqrt(0.25) = 0.5, so a 1000×800 crop
			// becomes 500×400.
			var stylesAppliedSize = new SizeF(resizeImageFactor * cropNow.Width, resizeImageFactor * cropNow.Height);
			var translatedCrop = new PointF(destCanvasSize.Width * referenceFrac,
				destCanvasSize.Height * referenceFrac2);
			CropRectangle transformedCrop = new CropRectangle(translatedCrop, stylesAppliedSize);
			IC_ProcessSettings settings = t.IcSettings;
			// LimitCropSize constrains the rectangle against the target's processing settings,
			// anchored at the center, before the center is mapped back to raw coordinates with
			// those same settings.
			transformedCrop =
				ImageCore.LimitCropSize(
					ref settings, transformedCrop,
					IC_AnchorPoint.IC_AP_CENTER,
					IC_ResizeCropType.IC_RCT_CAMERA);
			transformedCrop = new CropRectangle(
				ImageCore.Canvas2Raw(
					ref settings, transformedCrop.Center), transformedCrop.Size);
			return transformedCrop;
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
			// The target geometry is read from the same variant that receives the refit crop.
			argV.CropRawUnconstrained = this.transferCrop(argV);
		}
	}
}
