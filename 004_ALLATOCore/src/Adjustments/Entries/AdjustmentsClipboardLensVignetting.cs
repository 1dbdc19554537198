/*
 * Copies lens vignetting settings (amount, enabled state, shape and center) from a variant or a
 * property set and writes them onto a variant or a style property set. On both copy paths, the
 * default state depends only on whether the amount is exactly zero. After a property-set copy,
 * each value is pasted only when it is not default; after a variant copy, all four values are
 * pasted. Pasting onto a variant or a style layer needs only a core image.
 */
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
	public class AdjustmentsClipboardLensVignetting : AdjustmentsClipboardEntry
	{
		private bool copiedFromPropertySet;

		private bool amountDefault;
		private bool enabledDefault;
		private bool shapeDefault;
		private bool centerDefault;

		private float amount;
		private bool enabled;
		private VignettingShape shape;
		/// <summary>
		/// Starts at the image center, which is the center a paste writes if nothing has been
		/// copied yet.
		/// </summary>
		private VignettingCenter center = VignettingCenter.skhLVC_ImageCenter;

		public AdjustmentsClipboardLensVignetting() : base("LensVignetting") { }

		public override System.Collections.Generic.IEnumerable<string> AffectedProperties => new[] {
				"LensVignettingAmount",
				"LensVignettingEnabled",
				"LensVignettingShape",
				"LensVignettingCenter"
			};

		public override void Copy(ICoreVariant argV)
		{
			copiedFromPropertySet = false;

			amount = argV.LensVignettingAmount;
			enabled = argV.LensVignettingEnabled;
			center = argV.LensVignettingCenter;
			shape = argV.LensVignettingShape;

			// Only the amount counts here: an amount of 0 with vignetting enabled still marks the
			// entry as default.
			IsDefaultValue = amount == 0f;
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			copiedFromPropertySet = true;
			amountDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensVignettingAmount), out amount);
			enabledDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensVignettingEnabled), out enabled);
			shapeDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensVignettingShape), out shape);
			centerDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensVignettingCenter), out center);
			IsDefaultValue = amount == 0f;
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			// After a variant copy, copiedFromPropertySet is false, so the default flags are not
			// consulted.
			if (!amountDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensVignettingAmount), amount);

			if (!enabledDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensVignettingEnabled), enabled);

			if (!shapeDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensVignettingShape), shape);

			if (!centerDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensVignettingCenter), center);
		}

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
		{
			// Unlike the other lens entries, no lens correction support check is made; a variant
			// with a core image is enough.
			if ((argReadOnlyVariant != null) && (argReadOnlyVariant.CoreImage != null))
				PasteToStylePropertySet(argTargetLayer, argAddStandAloneStyleData: false);
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
		{
			if ((argV != null) && (argV.CoreImage != null))
			{
				if (!amountDefault || !copiedFromPropertySet)
					argV.LensVignettingAmount = amount;

				if (!shapeDefault || !copiedFromPropertySet)
					argV.LensVignettingShape = shape;

				if (!centerDefault || !copiedFromPropertySet)
					argV.LensVignettingCenter = center;

				if (!enabledDefault || !copiedFromPropertySet)
					argV.LensVignettingEnabled = enabled;
			}
		}
	}
}
