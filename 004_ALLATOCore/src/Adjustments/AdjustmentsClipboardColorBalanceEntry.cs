/*
 * Captures the four color balance values (master, shadow, midtone, highlight) from an image
 * variant or a property set and writes back whichever were captured. Copy fills the four nullable
 * fields and sets IsDefaultValue. PasteToStyleLayer and Paste both defer to
 * PasteToStylePropertySet, and Paste hands it the variant itself as the property set. A component
 * without a value is skipped, so the target keeps its own setting for it.
 */
using ALLATO.Common;
using p1.Diagnostics;
using GARTARO.ModelCoreWrapper;

using System;
using System.Collections.Generic;
using System.Linq;


namespace ALLATO.Core.Adjustments {
	public class AdjustmentsClipboardColorBalanceEntry : AdjustmentsClipboardEntry {
		public AdjustmentsClipboardColorBalanceEntry() : base("ColorBalanceGroup") { }

		public override IEnumerable<string> AffectedProperties =>
			new[] { "ColorBalance", "ColorBalanceShadow", "ColorBalanceMidtone", "ColorBalanceHighlight" };

		public override void Copy(ICoreVariant argV) {
			// Contains with readWriteOnly false checks whether any of the four keys is present in
			// the variant's settings. If none is, the entry is marked default, yet the four values
			// below are still read from the variant.
			bool anything = argV.Settings.Contains("ColorBalance", readWriteOnly: false);
			anything |= argV.Settings.Contains("ColorBalanceShadow", readWriteOnly: false);
			anything |= argV.Settings.Contains("ColorBalanceMidtone", readWriteOnly: false);
			anything |= argV.Settings.Contains("ColorBalanceHighlight", readWriteOnly: false);
			IsDefaultValue = !anything;

			m_master = argV.ColorBalance;
			m_shadow = argV.ColorBalanceShadow;
			m_midtone = argV.ColorBalanceMidtone;
			m_highlight = argV.ColorBalanceHighlight;
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
			bool anything = false;
			// The non-short-circuit |= makes all four lookups run, so every field is refreshed
			// even after one key has been found. The entry is default only when none of the four
			// keys exists.
			anything |= argPs.TryGetValue("ColorBalance", out m_master);
			anything |= argPs.TryGetValue("ColorBalanceShadow", out m_shadow);
			anything |= argPs.TryGetValue("ColorBalanceMidtone", out m_midtone);
			anything |= argPs.TryGetValue("ColorBalanceHighlight", out m_highlight);
			IsDefaultValue = !anything;
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
			// Each component is written only when it holds a value, so a partial copy does not
			// clear the target's other color balance keys.
			if (m_master.HasValue) {
				argTargetLayer.SetValue("ColorBalance", m_master.Value);
			}
			if (m_shadow.HasValue) {
				argTargetLayer.SetValue("ColorBalanceShadow", m_shadow.Value);
			}
			if (m_midtone.HasValue) {
				argTargetLayer.SetValue("ColorBalanceMidtone", m_midtone.Value);
			}
			if (m_highlight.HasValue) {
				argTargetLayer.SetValue("ColorBalanceHighlight", m_highlight.Value);
			}
		}

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer,
			AdjustmentsClipboard.PasteOperation argOperation) {
			// argOperation is not used; the style layer receives the same keys as a plain property
			// set.
			this.PasteToStylePropertySet(argTargetLayer, argAddStandAloneStyleData: false);
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
			// The variant is passed as the property set, so the same four keys are set directly on
			// it.
			this.PasteToStylePropertySet(argV, argAddStandAloneStyleData: false);
		}

		/// <summary>
		/// Captured color balance per tonal range; a value without HasValue is skipped at paste
		/// time.
		/// </summary>
		private ColorRGB? m_master;
		private ColorRGB? m_shadow;
		private ColorRGB? m_midtone;
		private ColorRGB? m_highlight;
	}
}
