/*
 * Copies white balance either as temperature and tint or, when only an RGB value exists and no
 * variant is available to convert it, as that RGB value. Both Copy overloads reset
 * lastResortWhitebalance to emptyWB, and every paste path checks it first, writing a non-empty
 * value as is. Otherwise temperature and tint are written directly, or converted to RGB on the
 * target image. After conversion, each channel is scaled by the ratio of source to target LCC
 * channel means when both LCC infos share a format version.
 */
using ImgCore;
using p1.Diagnostics;
using ALLATO.Common;
using ALLATO.Core.LocalAdjustments;
using GARTARO.ModelCoreWrapper;

using System;
using System.Collections.Generic;
using System.Linq;


namespace ALLATO.Core.Adjustments {
	public class AdjustmentsClipboardWhiteBalanceEntry : AdjustmentsClipboardEntry {
		public AdjustmentsClipboardWhiteBalanceEntry() : base("WhiteBalance") { }

		public override IEnumerable<string> AffectedProperties =>
			new[] { "WhiteBalanceTemperature", "WhiteBalanceTint", "WhiteBalance", };

		public override bool SupportsLocalAdjustments =>
			LocalAdjustmentsSupport.AdjustmentLayerSupportedProperties.ContainsKey("WhiteBalance");

		private float temperature;
		private float tint;
		private IC_LCCInfo? lcc;
		private bool tempSet;
		private bool tintSet;
		/// <summary>
		/// emptyWB is never assigned, so it keeps ColorRGB's default and serves as the marker for
		/// "no fallback RGB value".
		/// </summary>
		private ColorRGB emptyWB;
		private ColorRGB lastResortWhitebalance;

		public override void Copy(ICoreVariant argV) {
			temperature = argV.WhiteBalanceTemperature;
			tint = argV.WhiteBalanceTint;
			// A variant always yields both values, so both flags are set. The source LCC info is
			// kept for normalizing on paste.
			tempSet = tintSet = true;
			lastResortWhitebalance = emptyWB;
			lcc = argV.GetVariantLCCInfo();
			// Default status depends only on whether the WhiteBalance key is present, not on the
			// temperature and tint keys.
			IsDefaultValue = !argV.Settings.Contains("WhiteBalance", readWriteOnly: false);
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
			lcc = null;
			lastResortWhitebalance = emptyWB;
			// A true DefaultCopy result clears the matching flag, and the entry counts as default
			// if either flag is cleared.
			tempSet = !DefaultCopy(argPs, "WhiteBalanceTemperature", out temperature);
			tintSet = !DefaultCopy(argPs, "WhiteBalanceTint", out tint);
			IsDefaultValue = !tempSet || !tintSet;
			// If either value is default, or both are zero, the stored RGB white balance is tried
			// instead; an RGB value with all three channels zero is ignored.
			if (IsDefaultValue || (temperature == 0 && tint == 0)) {
				if (!DefaultCopy(argPs, "WhiteBalance", out ColorRGB wb)) {
					if (wb.B != 0 || wb.G != 0 || wb.R != 0) {
						// With a variant, the RGB value is converted to temperature and tint
						// through the image. Without one, it is kept verbatim for the paste paths.
						if (argV != null) {
							argV.CoreImage.Handle.ConvertRedGreenBlueToTemperatureAndTint(wb.R, wb.G, wb.B, out temperature, out tint);
							tempSet = tintSet = true;
						} else {
							lastResortWhitebalance = wb;
						}
						IsDefaultValue = false;
					}
				}
			}
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
			if (!lastResortWhitebalance.Equals(emptyWB)) {
				argTargetLayer.SetValue("WhiteBalance", lastResortWhitebalance);
			}
			if (tempSet) {
				argTargetLayer.SetValue("WhiteBalanceTemperature", temperature);
			}
			if (tintSet) {
				argTargetLayer.SetValue("WhiteBalanceTint", tint);
			}
		}

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
			if (!lastResortWhitebalance.Equals(emptyWB)) {
				argTargetLayer.SetValue("WhiteBalance", lastResortWhitebalance);
				return;
			}
			if (tempSet && tintSet) {
				//Convert temp/tint to RGB using the current image.
				argReadOnlyVariant.CoreImage.Handle.ConvertTemperatureAndTintToRedGreenBlue(temperature, tint,
					out float r, out float g, out float b);
				var layerLCC = argReadOnlyVariant.GetVariantLCCInfo();
				// Each channel is multiplied by the source mean over the target mean: a source red
				// mean of 0.6 and a target red mean of 0.5 scale r by 1.2. Without matching LCC
				// info, the unscaled RGB is written.
				if (lcc.HasValue && layerLCC.HasValue && lcc.Value.formatVersion == layerLCC.Value.formatVersion) {
					//As long as the lcc is valid, do the following normalization if the source and destination images are different
					r *= lcc.Value.redMean / layerLCC.Value.redMean;
					g *= lcc.Value.greenMean / layerLCC.Value.greenMean;
					b *= lcc.Value.blueMean / layerLCC.Value.blueMean;
				}
				argTargetLayer.SetValue("WhiteBalance", new ColorRGB(r, g, b));
			}
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
			if (!lastResortWhitebalance.Equals(emptyWB)) {
				argV.WhiteBalance = lastResortWhitebalance;
				return;
			}
			if (tempSet && tintSet) {
				//Convert temp/tint to RGB using the current image.
				IC_LCCInfo? targetLCC = argV.GetVariantLCCInfo();
				// Unlike PasteToStyleLayer, direct paste converts to RGB only when the LCC infos
				// match. Otherwise temperature and tint are set on the variant unchanged.
				if (lcc.HasValue && targetLCC.HasValue && lcc.Value.formatVersion == targetLCC.Value.formatVersion) {
					argV.CoreImage.Handle.ConvertTemperatureAndTintToRedGreenBlue(temperature, tint, out float r, out float g, out float b);
					r *= lcc.Value.redMean / targetLCC.Value.redMean;
					g *= lcc.Value.greenMean / targetLCC.Value.greenMean;
					b *= lcc.Value.blueMean / targetLCC.Value.blueMean;
					argV.WhiteBalance = new ColorRGB(r, g, b);
				} else {
					argV.WhiteBalanceTemperature = temperature;
					argV.WhiteBalanceTint = tint;
				}
			}
		}
	}
}
