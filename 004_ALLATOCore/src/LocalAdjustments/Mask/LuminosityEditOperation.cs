/*
 * Applies a luminosity-range mask edit to one local adjustments layer and can undo it. The
 * constructor snapshots a clone of the mask handle, the layer's index and name, and the process
 * settings. The first Execute without a given handle creates a luma mask and remembers its GUID
 * from the handle's metadata, and later calls update that mask by GUID. Revert restores the
 * snapshot and the name and forgets the GUID, so the next Execute creates a mask again.
 */
using ImgCore;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ALLATO.Localization;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    public class LuminosityEditOperation : IMaskOperation<LuminosityParameter, IC_CompositeMaskBlendMode, LocalAdjustmentsMaskHandle>, IMaskOperationRevertable, IMaskOperation<LuminosityParameter>
    {
		private readonly ImageCoreImageHandle m_imageHandle;
		private IC_ProcessSettings m_processSettings;
		private readonly LocalAdjustmentsMask m_inputMask;
		private readonly ILocalAdjustmentsLayerCollection m_inputLayers;
		private readonly LocalAdjustmentsMaskHandle m_originalMaskHandleClone;
		private readonly int m_maskIndex;
		/// <summary>
		/// Null until a luma mask is known; it decides between creating and updating in Execute.
		/// </summary>
		private Guid? m_lumaGuid;
		private readonly string m_layerName;

		public LuminosityEditOperation(
			[NotNull] ICoreVariant argVariant,
			[NotNull] LocalAdjustmentsMask argMask)
		{
			m_imageHandle = argVariant.CoreImage.Handle.Handle;
			m_processSettings = argVariant.GetICProcessSettings();
			// Looked up once; Execute and Revert reach the layer only through this index.
			m_maskIndex = argVariant.LocalAdjustmentsLayers.IndexOf(argMask, false);

			m_inputMask = argMask;
			var originalHandle = argMask.GetHandle();
			// A mask with no handle also yields null here and so throws.
			var myOriginalMaskHandleClone = originalHandle?.CloneWithLogging();
			if (myOriginalMaskHandleClone == null)
				throw new ArgumentException("argMask couldn't be cloned");

			m_originalMaskHandleClone = myOriginalMaskHandleClone;

			m_inputLayers = argVariant.LocalAdjustmentsLayers;
			m_layerName = m_inputLayers[m_maskIndex].Name;
		}

		public void Execute(LuminosityParameter argParams, IC_CompositeMaskBlendMode argBlendMode, LocalAdjustmentsMaskHandle argLumaMaskHandle = null)
		{
			if (argLumaMaskHandle == null && m_lumaGuid == null)
			{
				LocalAdjustmentsMaskHandle copyMaskHandle = null;
				var didRenameLayer = LayerNaming.WasLayerNameRenamed(m_inputLayers[m_maskIndex].Name);
				// Passing the settings by ref lets the call write them back into the copy kept for
				// later calls.
				m_inputMask?.CreateLumaMask(
					m_imageHandle,
					argParams.ToIcParameter(),
					m_maskIndex,
					argBlendMode,
					ref m_processSettings,
					didRenameLayer,
					out copyMaskHandle);
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetGuidInfo(copyMaskHandle, out var fromHandleGuid);
				m_lumaGuid = fromHandleGuid;

				// A layer the user has not renamed gets the next free group mask name.
				if (!didRenameLayer)
				{
					var existingLayerNames = m_inputLayers
						.Where(x => !string.IsNullOrEmpty(x?.Name))
						.Select(x => x.Name);
					m_inputLayers[m_maskIndex].Name = LayerNaming.NextLayerName(
						existingLayerNames,
						Localize.GROUP_MASK_LAYER_NAME);
				}

				return;
			}
			else if (m_lumaGuid == null)
			{
				// A passed-in handle only supplies the GUID to update by.
				LocalAdjustmentsMaskHandleMetadataHelper.TryGetGuidInfo(argLumaMaskHandle, out var providedGuid);
				m_lumaGuid = providedGuid;
			}

			if (m_lumaGuid is Guid lumaGuid)
			{
				m_inputMask.UpdateLumaMask(
					m_imageHandle,
					argParams.ToIcParameter(),
					m_maskIndex,
					ref m_processSettings,
					lumaGuid);
			}

		}

		public void Execute(LuminosityParameter argParams)
		{
			Execute(argParams, IC_CompositeMaskBlendMode.IC_COMPOSITE_MASK_BLEND_LUMA, null);
		}

		public void Revert()
		{
			m_inputMask.RestoreMaskState(m_originalMaskHandleClone);
			m_lumaGuid = null;
			m_inputLayers[m_maskIndex].Name = m_layerName;
		}
    }
}
