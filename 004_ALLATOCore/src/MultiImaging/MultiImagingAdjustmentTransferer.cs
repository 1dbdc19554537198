using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Adjustments;
using ALLATO.Core.Adjustments.Entries;
using ALLATO.Core.Dehaze;
using ALLATO.Common;
using ALLATO.Core.Interfaces;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using static ALLATO.Core.Adjustments.AdjustmentsClipboard;

namespace ALLATO.Core.MultiImaging
{
	/// <summary>
	/// Copies settings between variants; panoramas leave out lens, spot, crop and geometry
	/// settings, other types leave nothing out.
	/// </summary>
	internal class MultiImagingAdjustmentTransferer
	{
		private const bool c_includeLayers = false;
		private const bool c_includeBrushSettings = false;
		private const bool c_onlyIncludeLayerSupportedAdjustments = false;

		/// <summary>
		/// Removal is by exact entry name, so any leading space is part of the key matched.
		/// </summary>
		private static readonly string[] s_excludedAdjustmentsPanorama = new[]
		{
			"SpotTypeBlack",
			"SpotTypeClone",
			"SpotTypeDust",
			"SpotTypeSpot",
			"LCCSideCarInMemory",
			"LensColorCast",
			"LensLccDustRemovalEnabled",
			"LensDiffractionCorrectionEnabled",
			"LensLccLightFalloffGroup",
			" LensGeometricAberration",
			"LensLightFallOff",
			"LensProfile",
			"LensRadialBlur",
			"ChromaticAberration",
			"PurpleFringingAmount",
			"AllowDistortedCorners",
			"CropRawUnconstrained",
			"CropAspectRatioName",
			"AllowCropOutsideOfImage",
			"RotationAdjustment",
			"Rotation",
			"Flip",
			"KeystoneTiltY",
			"KeystoneTiltX",
			"KeystoneAmount",
			"KeystoneAspect"
		};

		private readonly string[] m_propertiesToExclude;

		internal MultiImagingAdjustmentTransferer(MultiImageType argType)
		{
			if (argType == MultiImageType.Panorama)
			{
				this.m_propertiesToExclude = MultiImagingAdjustmentTransferer.s_excludedAdjustmentsPanorama;
				return;
			}

			var emptyArray = new string [0];
			this.m_propertiesToExclude = emptyArray;
		}

		/// <summary>
		/// Copies only metadata entries, never adjustments, each pasted straight onto the
		/// destination.
		/// </summary>
		public void CopyApplyMetaData(ICoreVariant argSource, ICoreVariant argDestination)
		{
			var adjClipboardMetaData = new List<AdjustmentsClipboardEntry>();
			AdjustmentsClipboard.AddMetadataEntriesToList(adjClipboardMetaData, false);
			foreach (AdjustmentsClipboardEntry entry in adjClipboardMetaData)
			{
				entry.Copy(argSource);
				entry.Paste(argDestination, PasteOperation.CopyApply);
			}
		}

		public void CopyApplyAdjustmentsAndMetadata(ICoreVariant argSource, ICoreVariant argDestination, MaskRegenerationManagers argAiMaskingManager)
		{
			// The source's entries that its auto selection picks (those eligible and not at their
			// default), without layers or brush settings.
			var entries = new AdjustmentsClipboardEntryList(argSource.ProcessingEngine);
			AdjustmentsClipboard.MakeListOfClipboardEntries(entries, false, false, false, EnvironmentCommon.Default.ColorProfileLibrary,
				new NoopDehazeAutoPropertiesCalculator(), argAiMaskingManager, false, c_includeBrushSettings);

			foreach (string propertyName in this.m_propertiesToExclude)
			{
				entries.Remove(propertyName);
			}

			// Exclusions are removed before the paste so they are never pasted to the destination.
			foreach (AdjustmentsClipboardEntry entry in entries)
			{
				entry.Copy(argSource);
				entry.IsChecked = entry.IsElligableForAutoSelection && !entry.IsDefaultValue;
			}

			foreach (AdjustmentsClipboardEntry entry in entries.Where(e => e.IsChecked).ToArray())
			{
				entry.Paste(argDestination, PasteOperation.CopyApply);
			}

			this.CopyApplyMetaData(argSource, argDestination);
		}
	}
}
