/*
 * Applies a style to a variant as an undoable action. Do records a deep copy of the variant's
 * styles, suspends layout and runs the subclass's SetStyleFunction. If the style sets any lens or
 * LCC key, Do also records the lens curve values before refilling them. It then re-applies any LCC
 * id that the change removed, and layout resumes with a geometry update. Undo restores the
 * recorded styles and, if they were recorded, the curves.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core;
using ALLATO.Core.LCC;
using System;

namespace ALLATO.Components.Styles {
	public abstract class SetStyleAction : ALLATO.Core.Action {
		protected ALLATO.Core.Style style;
		protected ICoreVariant variant;
		/// <summary>
		/// Filled by each Do and read by Undo, so Do must run before Undo.
		/// </summary>
		IReadOnlyCollection<ALLATO.Core.Style> undoValues = null;

		/// <summary>
		/// Stays null unless the applied style set a lens or LCC key; Undo uses that null check to
		/// decide whether to restore curves.
		/// </summary>
		PropertySet curveUndoValues = null;

		public SetStyleAction(ICoreVariant variant, ALLATO.Core.Style style) {
			this.style = style;
			this.variant = variant;
		}

		public override void Do() {
			SetStyle();
		}

		private void SetStyle() {
			// Copied into a new list so the before-set stays fixed while SetStyleFunction changes
			// the variant.
			List<string> allVariantLCCBeforeChanges = new List<string>(variant.GetVariantLCCIds());
			undoValues = variant.Settings.GetSylesDeepCopy(variant);
			// Cleared so a repeated Do never keeps curves from an earlier run.
			curveUndoValues = null;
			// The finally block resumes layout even if SetStyleFunction throws.
			variant.Settings.SuspendLayout();
			try {
				SetStyleFunction();
				var lccProps = new string[] { "LensId", "Lccid", "Aperture", "FocalLength", "Shift", "ShiftDirection", "Tilt", "TiltDirection", "LensShiftXY" };
				// A style that sets only "Aperture" matches here, while a style with none of these
				// keys skips curve handling.
				if(style.GetSetKeys().Intersect(lccProps).Any()) {
					curveUndoValues = new PropertySet();
					// Curves are recorded before FillLensCurves overwrites them.
					curveUndoValues.SetValue("LensGeometricAberrationCurve", variant.LensGeometricAberrationCurve);
					curveUndoValues.SetValue("LensLightFallOffCurve", variant.LensLightFallOffCurve);
					curveUndoValues.SetValue("LensRadialBlurRadialCurve", variant.LensRadialBlurRadialCurve);
					curveUndoValues.SetValue("LensRadialBlurTransverseCurve", variant.LensRadialBlurTransverseCurve);
					curveUndoValues.SetValue("LensChromaFringingRedShiftCurve", variant.LensChromaFringingRedShiftCurve);
					curveUndoValues.SetValue("LensChromaFringingRedRaCurve", variant.LensChromaFringingRedRaCurve);
					curveUndoValues.SetValue("LensChromaFringingRedStrengthCurve", variant.LensChromaFringingRedStrengthCurve);
					curveUndoValues.SetValue("LensChromaFringingBlueShiftCurve", variant.LensChromaFringingBlueShiftCurve);
					curveUndoValues.SetValue("LensChromaFringingBlueRaCurve", variant.LensChromaFringingBlueRaCurve);
					curveUndoValues.SetValue("LensChromaFringingBlueStrengthCurve", variant.LensChromaFringingBlueStrengthCurve);
					curveUndoValues.SetValue("LensVignettingEnabled", variant.LensVignettingEnabled);
					curveUndoValues.SetValue("LensColorCast", variant.LensColorCast);
					curveUndoValues.SetValue("LensLccLightFalloff", variant.LensLccLightFalloff);
					// True only when the style has a LensId that differs from the variant's
					// current one.
					bool lensIdChanged = style.Contains("LensId") && style.GetValue<Guid>("LensId") != variant.LensId;
					variant.FillLensCurves(lensIdChanged, false);
				}
				var luiFinal = new List<string>(variant.GetVariantLCCIds());
				// These are the ids present before but gone after, e.g. before {A,B} and after {B}
				// gives {A}.
				var difUi = allVariantLCCBeforeChanges.Except(luiFinal);

				foreach(var undoValue in undoValues) {
					// Each recorded style whose Lccid was dropped is applied to the variant again.
					if(undoValue.Contains("Lccid") && difUi.Contains(undoValue.GetValue<string>("Lccid"))) {
						LccManagementBase.ApplyLCCToVariant(variant, undoValue, string.Empty, string.Empty, string.Empty, false, false);
					}
				}
			} finally {
				variant.Settings.ResumeLayout(Variant.PropertyAffects.Geometry);
			}
		}

		public override void Undo() {
			variant.Settings.SetStyles(undoValues, false);
			if(curveUndoValues != null) {
				variant.Settings.SetValues(curveUndoValues.GetValues());
				// Runs only after the recorded curve values are set back.
				variant.AdjustLensValidProperties();
			}
		}

		public override string Name
		{
			get { return style.GetValue<string>("StyleName"); }
		}

		/// <summary>
		/// Runs inside Do with layout suspended, after the styles are recorded and before the lens
		/// curves are checked.
		/// </summary>
		public abstract void SetStyleFunction();
	}
}
