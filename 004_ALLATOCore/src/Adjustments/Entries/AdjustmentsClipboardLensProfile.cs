/*
 * Copies an image's lens profile (lens and revision ids, shift, tilt and their directions, lens
 * shift point, aperture and focal length) and pastes it onto a variant or a style layer. After a
 * property-set copy each value has its own default flag, and only non-default values are pasted.
 * After a variant copy all values are pasted except aperture and focal length, which follow their
 * own flags. Optic center data is taken only from a stand-alone property set and written only to
 * style layers, and the stand-alone style paste runs the style-layer path with no variant.
 */
using System;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
	public class AdjustmentsClipboardLensProfile : AdjustmentsClipboardEntry
	{
		private bool copiedFromPropertySet;

		/// <summary>
		/// Per-value default flags filled by the property-set copy; the variant copy sets only the
		/// aperture and focal-length flags.
		/// </summary>
		private bool lensIdDefault;
		private bool shiftDefault;
		private bool shiftDirectionDefault;
		private bool tiltDefault;
		private bool tiltDirectionDefault;
		private bool lensShiftXYDefault;
		private bool apertureDefault;
		private bool focalLengthDefault;

		/// <summary>
		/// The revision id has no flag of its own and is copied and pasted together with the lens
		/// id.
		/// </summary>
		private Guid lensId;
		private Guid lensRevisionId;
		private float shift;
		private float shiftDirection;
		private float tilt;
		private float tiltDirection;
		private float aperture;
		private float focalLength;
		private ImmutablePoint lensShiftXY;
		private ImmutablePoint m_opticCenter;
		private bool m_opticCenterEnabled;

		/// <summary>
		/// Set only when copying from a stand-alone property set, and they decide whether the optic
		/// center values are written to style layers.
		/// </summary>
		private bool m_opticCenterCopied;
		private bool m_opticCenterEnabledCopied;

		public AdjustmentsClipboardLensProfile() : base("LensProfile") { }

		public override System.Collections.Generic.IEnumerable<string> AffectedProperties => new[] {
				"LensId",
				"Shift",
				"ShiftDirection",
				"Tilt",
				"TiltDirection",
				"Aperture",
				"FocalLength",
				"LensShiftXY",
			};

		public override void Copy(ICoreVariant argV)
		{
			copiedFromPropertySet = false;

			lensId = argV.LensId;
			lensRevisionId = argV.LensRevisionID;
			shift = argV.Shift;
			shiftDirection = argV.ShiftDirection;
			tilt = argV.Tilt;
			tiltDirection = argV.TiltDirection;
			aperture = argV.Aperture;
			// Aperture and focal length keep default flags even after a variant copy, because
			// Paste checks those two flags alone.
			apertureDefault = !argV.Settings.Contains(nameof(ICoreVariant.Aperture), argIncludeDefaults: false);
			focalLength = argV.FocalLength;
			focalLengthDefault = !argV.Settings.Contains(nameof(ICoreVariant.FocalLength), argIncludeDefaults: false);
			lensShiftXY = argV.LensShiftXY;

			// Default only when the settings hold no explicit value for any of the listed
			// properties and both aperture and focal length are default.
			IsDefaultValue =
				(!argV.Settings.Contains("LensId", false)) &&
				(!argV.Settings.Contains("Shift", false)) &&
				(!argV.Settings.Contains("ShiftDirection", false)) &&
				(!argV.Settings.Contains("Tilt", false)) &&
				(!argV.Settings.Contains("TiltDirection", false)) &&
				(!argV.Settings.Contains("LensShiftXY", false)) &&
				apertureDefault && focalLengthDefault;
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			copiedFromPropertySet = true;
			lensIdDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensId), out lensId);
			// The result is ignored because the revision id follows the lens id flag.
			DefaultCopy(argPs, nameof(ICoreVariant.LensRevisionID), out lensRevisionId);
			shiftDefault = DefaultCopy(argPs, nameof(ICoreVariant.Shift), out shift);
			shiftDirectionDefault = DefaultCopy(argPs, nameof(ICoreVariant.ShiftDirection), out shiftDirection);
			tiltDefault = DefaultCopy(argPs, nameof(ICoreVariant.Tilt), out tilt);
			tiltDirectionDefault = DefaultCopy(argPs, nameof(ICoreVariant.TiltDirection), out tiltDirection);
			lensShiftXYDefault = DefaultCopy(argPs, nameof(ICoreVariant.LensShiftXY), out lensShiftXY);
			apertureDefault = DefaultCopy(argPs, nameof(ICoreVariant.Aperture), out aperture);
			focalLengthDefault = DefaultCopy(argPs, nameof(ICoreVariant.FocalLength), out focalLength);

			if (argV == null)
			{
				m_opticCenterCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensOpticCenter), out m_opticCenter);
				m_opticCenterEnabledCopied = !DefaultCopy(argPs, nameof(ICoreVariant.LensOpticCenterEnabled), out m_opticCenterEnabled);
			}

			IsDefaultValue =
				lensIdDefault && shiftDefault && shiftDirectionDefault && tiltDefault &&
				tiltDirectionDefault && lensShiftXYDefault && apertureDefault && focalLengthDefault &&
				(!m_opticCenterCopied && !m_opticCenterEnabledCopied);
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			// Passing a null variant lets aperture and focal length be written; the operation
			// argument is not used by the style-layer path.
			PasteToStyleLayer(null, argTargetLayer, AdjustmentsClipboard.PasteOperation.CopyApply);
		}

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
		{
			if (!lensIdDefault || !copiedFromPropertySet)
			{
				argTargetLayer.SetValue(nameof(ICoreVariant.LensId), lensId);
				argTargetLayer.SetValue(nameof(ICoreVariant.LensRevisionID), lensRevisionId);
			}

			if (!shiftDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.Shift), shift);

			if (!shiftDirectionDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.ShiftDirection), shiftDirection);

			if (!tiltDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.Tilt), tilt);

			if (!tiltDirectionDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.TiltDirection), tiltDirection);

			if (!lensShiftXYDefault || !copiedFromPropertySet)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensShiftXY), lensShiftXY);

			if (!apertureDefault || !copiedFromPropertySet)
			{
				// When a target variant is given, aperture and focal length are not written to the
				// layer, so they reach only stand-alone property sets.
				if (argReadOnlyVariant == null)
					argTargetLayer.SetValue(nameof(ICoreVariant.Aperture), aperture);
			}

			if (!focalLengthDefault || !copiedFromPropertySet)
			{
				if (argReadOnlyVariant == null)
					argTargetLayer.SetValue(nameof(ICoreVariant.FocalLength), focalLength);
			}

			if (m_opticCenterCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensOpticCenter), m_opticCenter);

			if (m_opticCenterEnabledCopied)
				argTargetLayer.SetValue(nameof(ICoreVariant.LensOpticCenterEnabled), m_opticCenterEnabled);
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
		{
			if (!lensIdDefault || !copiedFromPropertySet)
				argV.SetLensID(lensId, lensRevisionId);

			if (!shiftDefault || !copiedFromPropertySet)
				argV.Shift = shift;

			if (!shiftDirectionDefault || !copiedFromPropertySet)
				argV.ShiftDirection = shiftDirection;

			if (!tiltDefault || !copiedFromPropertySet)
				argV.Tilt = tilt;

			if (!tiltDirectionDefault || !copiedFromPropertySet)
				argV.TiltDirection = tiltDirection;

			if (!lensShiftXYDefault || !copiedFromPropertySet)
				argV.LensShiftXY = lensShiftXY;

			// Unlike the other values, these two are checked against their own flag alone; after a
			// variant copy those flags come from the variant's settings.
			if (!apertureDefault)
				argV.Aperture = aperture;

			if (!focalLengthDefault)
				argV.FocalLength = focalLength;
		}
	}
}
