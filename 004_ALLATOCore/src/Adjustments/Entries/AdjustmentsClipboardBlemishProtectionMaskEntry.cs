/*
 * Copies the blemish-removal protection mask from one variant and pastes it onto another, adapting
 * it to the destination's rotation and size. Copy keeps its own clone of the source mask handle
 * and records the source's effective rotation, which is Rotation minus RotationAdjustment. Each
 * paste works on a further clone, so one copy can be pasted many times. If the rotation change
 * needs a transform, or the mask does not match the destination image, a constant mask is rebuilt
 * at the same density and any other mask is reshaped to fit. Otherwise the clone is set directly,
 * and whether the mask is constant, and its density, are only worked out when a reshape needs
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ImgCore;
using Newtonsoft.Json;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.ModelEntities;
using static ALLATO.Core.Adjustments.AdjustmentsClipboard;
using ALLATO.Framework;

namespace ALLATO.Core.Adjustments.Entries
{
	public class AdjustmentsClipboardBlemishProtectionMaskEntry : AdjustmentsClipboardEntry
	{
		/// <summary>
		/// Zero offsets passed to IC_MaskReshape, so the reshaped mask is fitted without any shift.
		/// </summary>
		private const int c_shapemove_x = 0;
		private const int c_shapemove_y = 0;

		private WeakReference<ICoreVariant> m_sourceVariant;
		/// <summary>
		/// Effective source rotation at copy time, compared with the destination's effective
		/// rotation when pasting to choose a mask transform.
		/// </summary>
		private float m_sourceRotation;

		/// <summary>
		/// Clone owned by this entry; null means nothing was copied, and any paste then returns
		/// without changes.
		/// </summary>
		private ImgCore.LocalAdjustmentsMaskHandle m_copiedMaskHandle;

		// Density and MaskConstant should be loaded on demand so that adjustments clipboard does not take unnecessary time
		// when opening a clipboard with many file pastes
		private bool? m_isMaskConstant;
		private float? m_maskDensity;

		private LocalAdjustmentsMask.GeneratedMaskContentsType m_generatedMaskContents;
		private LocalAdjustmentsMask.SkinMaskType m_skinMaskOptions;

		public AdjustmentsClipboardBlemishProtectionMaskEntry() : base("Mask")
		{
		}

		public override IEnumerable<string> AffectedProperties => new[] { "Mask" };

		public override void Copy(ICoreVariant argV)
		{
			Copy(argV, argV);
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			m_sourceVariant = new WeakReference<ICoreVariant>(argV);

			// Reset before the early returns, so a failed copy leaves the entry at its default
			// with no handle instead of keeping a mask from an earlier copy.
			IsDefaultValue = true;
			m_copiedMaskHandle = null;
			LocalAdjustmentsMask mask = argV.RetouchingLayers.BlemishRemovalProtectionMask;
			if (argV.CoreImage == null || mask == null)
			{
				return;
			}
			m_sourceRotation = argV.Rotation - argV.RotationAdjustment;

			ImgCore.LocalAdjustmentsMaskHandle handleCaptured = mask?.GetHandle();
			if (handleCaptured == null)
			{
				return;
			}

			m_copiedMaskHandle = handleCaptured.CloneWithLogging("Copy");
			// The cached constancy and density described the previous mask, so they are cleared
			// and recomputed on demand.
			m_isMaskConstant = null;
			m_maskDensity = null;

			// The copied mask is treated as plain mask content, and these values are passed on
			// whenever the mask is recreated during a paste.
			m_generatedMaskContents = LocalAdjustmentsMask.GeneratedMaskContentsType.None;
			m_skinMaskOptions = default;
			IsDefaultValue = false;
		}

		public override void Paste(ICoreVariant argV, PasteOperation argOperation)
		{
			PasteToStyleLayer(argV, argV, argOperation);
		}

		public override void PasteToStyleLayer(ICoreVariant argDestinationVariant, IPropertySet a, PasteOperation argOperation)
		{
			if (m_copiedMaskHandle == null)
			{
				return;
			}

			// Paste from a fresh clone so the stored handle stays intact for later pastes into
			// other variants.
			ImgCore.LocalAdjustmentsMaskHandle b = m_copiedMaskHandle?.CloneWithLogging("PasteToStyleLayer");
			if (b == null)
			{
				return;
			}

			if (argDestinationVariant == null)
			{
				return;
			}
			ImgCore.ImageCoreImageHandle imageHandle = argDestinationVariant.CoreImage?.Handle?.Handle;
			float targetRotation = argDestinationVariant.Rotation - argDestinationVariant.RotationAdjustment;

			IC_MaskReshapeTransform transformMode = AdjustmentsClipboardLocalAdjustmentsMaskEntry.RotationToMaskTransformMode(m_sourceRotation, targetRotation);
			bool isTransform = transformMode != IC_MaskReshapeTransform.mrtNone;
			// IC_MaskMatch below 1 means the mask does not fit the destination image; with no
			// image handle, only the rotation decides whether to reshape.
			bool dimensionsAreDifferent = imageHandle != null && ImgCore.ImgCoreDll.IC_MaskMatch(imageHandle, b) < 1;
			bool requiresReshape = isTransform || dimensionsAreDifferent;
			if (requiresReshape)
			{
				// Reshape mask to match image in destination variant
				CoreCloneMethod cloneMethod = MaskBasicOperations.GetMaskType(b);
				// This check sits outside the try, so an unsupported mask type surfaces as
				// IncompatibleMaskTypeException rather than the generic wrapped exception.
				if (!cloneMethod.IsAdjustmentLayerMask())
				{
					throw new IncompatibleMaskTypeException(cloneMethod,
						"Could not apply blemish mask");
				}

				try
				{
					// Speed up copying a constant mask
					GetMaskIsConstantAndDensityIfNotAlreadySet();
					int width = argDestinationVariant.ImageDimensions.Width;
					int height = argDestinationVariant.ImageDimensions.Height;
					IC_MaskReshapeMode mode = IC_MaskReshapeMode.IC_MASK_RESHAPE_FIT;

					// PASTE-CONSTANT
					if (m_isMaskConstant.GetValueOrDefault() && argDestinationVariant.CoreImage != null)
					{
						// A constant mask skips pixel reshaping: a new mask sized for the
						// destination image is filled uniformly with the copied density.
						ImgCore.LocalAdjustmentsMaskHandle constantMask = LocalAdjustmentsMask.CreateMaskCompatibleWithImage(argDestinationVariant.CoreImage, default, null, "PasteToStyleLayer").GetHandle();
						if (constantMask == null)
						{
							throw new NullReferenceException("Blemish mask handle was null when creating mask for IC_MaskHomogenize");
						}
						// IC_MaskHomogenize writes its result back into the same variable, so
						// constantMask now holds the homogenized mask.
						ImgCore.ImgCoreDll.IC_MaskHomogenize(constantMask, out constantMask, m_maskDensity.Value);

						LocalAdjustmentsMask constantBlemishMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(constantMask, LocalAdjustmentsMask.GeneratedMaskContentsType.None, default, null);
						argDestinationVariant.RetouchingLayers.SetBlemishRemovalProtectionMask(constantBlemishMask, false);
					}
					else
					{
						// A mask with varying content is reshaped to the destination's width and
						// height, using FIT mode and the rotation transform.
						LocalAdjustmentsMask mask2 = CreateMaskWithReshape(b, transformMode, mode, width, height);
						argDestinationVariant.RetouchingLayers.SetBlemishRemovalProtectionMask(mask2, false);
					}
				}
				catch (Exception)
				{
					// Any failure in the reshape path, including the null constant-mask handle, is
					// rethrown as one generic error naming the destination file.
					Exception innerException = new Exception("Description: The mask is incompatible with the variant" + Environment.NewLine + "File: " + argDestinationVariant.CoreImage?.FullpathFilename);
					throw new Exception("Could not apply blemish mask", innerException);
				}
			}
			else
			{
				// Same effective rotation and matching dimensions: the clone is wrapped as is,
				// keeping the generated-content and skin options.
				LocalAdjustmentsMask blemishMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(b, m_generatedMaskContents, m_skinMaskOptions, null);
				argDestinationVariant.RetouchingLayers.SetBlemishRemovalProtectionMask(blemishMask, false);
			}
		}

		private LocalAdjustmentsMask CreateMaskWithReshape(ImgCore.LocalAdjustmentsMaskHandle argMaskHandle, IC_MaskReshapeTransform argTransformMode, IC_MaskReshapeMode argReshapeMode, int argDestinationWidth, int argDestinationHeight)
		{
			int result = ImgCore.ImgCoreDll.IC_MaskReshape(argMaskHandle, argDestinationWidth, argDestinationHeight, c_shapemove_x, c_shapemove_y, argTransformMode, argReshapeMode, out ImgCore.LocalAdjustmentsMaskHandle newMask);
			
			// The reshaped handle is wrapped with the entry's generated-content and skin options
			// to form the destination's mask.
			return LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(newMask, m_generatedMaskContents, m_skinMaskOptions, null);
		}

		#region Serialization
		// This entry applies to an already-serialized aspect of RetouchingLayerCollection,
		//		handled by a member field in Variant, so there's no need to export this property to a style layer
		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			// The target property set is left untouched; the call only logs and fails in debug
			// builds.
			Log.LogLineAndDebugFail("AdjustmentsClipboardBlemishProtectionMaskEntry Is not applicable to a style");
			return;
		}
		#endregion

		/// <summary>
		/// Works out constancy and density once per copied mask. With no handle, the mask counts as
		/// constant with density 0. The attributes tell the compiler that both fields are non-null
		/// afterwards, which the paste path relies on for m_maskDensity.Value.
		/// </summary>
		[MemberNotNull(nameof(m_isMaskConstant))]
		[MemberNotNull(nameof(m_maskDensity))]
		private void GetMaskIsConstantAndDensityIfNotAlreadySet()
		{
			if (m_copiedMaskHandle == null)
			{
				m_isMaskConstant = true;
				m_maskDensity = 0f;
				return;
			}
			if (m_isMaskConstant == null || m_maskDensity == null)
			{
				m_isMaskConstant = MaskBasicOperations.IsMaskConstant(m_copiedMaskHandle, out float maskDensity);
				m_maskDensity = maskDensity;
			}
		}
	}
}
