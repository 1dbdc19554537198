using System;
using System.Diagnostics.CodeAnalysis;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Core.Retouching;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.ModelEntities;
using ALLATO.Framework;
using ImgCore;
using System.Collections.Generic;

namespace ALLATO.Core.Adjustments.Entries
{
	/// <summary>
	/// Mask clipboard entry for local adjustments
	/// </summary>
	public class AdjustmentsClipboardProtectionMaskEntry :
		AdjustmentsClipboardEntry
	{
		private readonly Func<IRetouchingLayerCollection, LocalAdjustmentsMask> m_getMask;
		private readonly Action<IRetouchingLayerCollection, LocalAdjustmentsMask> m_setMask;
		private readonly String m_maskTypeName;

		// masks with skintones and with no recipe preserve the rotation that they are created at

		private float                                m_sourceRotation;
		private Boolean?                             m_isMaskConstant;
		private Single?                              m_maskDensity;
		private LocalAdjustmentsMask.GeneratedMaskContentsType   m_generatedMaskContents;
		private LocalAdjustmentsMask.SkinMaskType    m_skinMaskOptions;

		private const Int32 c_shapemove_x = 0;
		private const Int32 c_shapemove_y = 0;

		private LocalAdjustmentsMaskHandle m_copiedMaskHandle;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdjustmentsClipboardProtectionMaskEntry"/> class.
		/// </summary>
		/// <param name="argGetMask">A function returning the mask to copy</param>
		/// <param name="argSetMask">A function setting a mask on an IVariant</param>
		/// <param name="argMaskTypeName">Name of the mask type</param>
		public AdjustmentsClipboardProtectionMaskEntry(
			Func<IRetouchingLayerCollection, LocalAdjustmentsMask> argGetMask,
			Action<IRetouchingLayerCollection, LocalAdjustmentsMask> argSetMask,
			String argMaskTypeName) :
			base("Mask")
		{
			m_getMask = argGetMask;
			m_setMask = argSetMask;
			m_maskTypeName = argMaskTypeName;
		}

		#region Public methods
		/// <summary>
		/// Gets the affected properties.
		/// </summary>
		/// <value>The affected properties.</value>
		public override IEnumerable<String> AffectedProperties
		{
			get { yield return "Mask"; }
		}

		/// <summary>
		/// Performs a copy for the clipboard based on variant type
		/// </summary>
		/// <param name="argV">The variant to retrieve values from</param>
		public override void Copy(ICoreVariant argV)
		{
			Copy(argV, argV);
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			//NOTE: This differs for the target variant where we only apply a mask if it's reshaped properly

			IsDefaultValue = true;
			m_copiedMaskHandle = null;

			// Get a copy of the mask handle

			LocalAdjustmentsMask mask = m_getMask(argV.RetouchingLayers);
			// With no mask or no handle, IsDefaultValue stays true and no mask handle is kept.
			if (mask == null)
				return;

			// Rotation is stored without the user's rotation adjustment, so paste compares base
			// orientations only. For example, 97 - 7 gives 90.
			m_sourceRotation = argV.Rotation - argV.RotationAdjustment;
			LocalAdjustmentsMaskHandle maskHandle = mask.GetHandle();

			if (maskHandle == null)
				return;

			// The entry keeps its own clone so later edits or disposal of the source mask do not
			// change what is pasted.
			m_copiedMaskHandle = maskHandle.CloneWithLogging("Copy");
			m_isMaskConstant = null;
			m_maskDensity = null;
			m_generatedMaskContents = LocalAdjustmentsMask.GeneratedMaskContentsType.None;
			m_skinMaskOptions = new LocalAdjustmentsMask.SkinMaskType();

			IsDefaultValue = false;
		}

		/// <summary>
		/// Pastes the specified mask into the specified variant
		/// </summary>
		/// <param name="argV">The destination variant</param>
		/// <param name="argOperation">Operation that consists of the type of paste operation any additional paste parameters</param>
		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
		{
			PasteToStyleLayer(argV, argV, argOperation);
		}


		/// <summary>
		/// Pastes the specified mask into the specified variant's default layer
		/// </summary>
		/// <param name="argDestinationVariant">Destination variant where to save the local adjustments</param>
		/// <param name="argUnused">Empty property set (this method does not support using a style's layer as destination)</param>
		/// <param name="argOperation">Operation that consists of the type of paste operation any additional paste parameters</param>
		public override void PasteToStyleLayer(ICoreVariant argDestinationVariant, IPropertySet argUnused, AdjustmentsClipboard.PasteOperation argOperation)
		{

			// A fresh clone is taken on every paste so the stored handle can be pasted again into
			// other variants.
			LocalAdjustmentsMaskHandle sourceMaskHandle = m_copiedMaskHandle?.CloneWithLogging("PasteToStyleLayer");
			if (sourceMaskHandle == null || argDestinationVariant == null)
				return;

			ImageCoreImageHandle destinationHandle = argDestinationVariant.CoreImage?.Handle?.Handle;

			float destinationRotation = argDestinationVariant.Rotation - argDestinationVariant.RotationAdjustment;
			IC_MaskReshapeTransform transformMode = AdjustmentsClipboardLocalAdjustmentsMaskEntry.RotationToMaskTransformMode(m_sourceRotation, destinationRotation);

			// compatibility is that this mask is an adjustment mask AND the reshape would be valid

			if ((transformMode != IC_MaskReshapeTransform.mrtNone) || (destinationHandle != null && ImgCoreDll.IC_MaskMatch(destinationHandle, sourceMaskHandle) < 1))
			{
				// Step 1 See if it's a singular mask

				CoreCloneMethod maskType = sourceMaskHandle.GetMaskType();
				// Only adjustment layer masks can be reshaped. Any other type is rejected before
				// any reshape is attempted.
				if (!maskType.IsAdjustmentLayerMask())
				{
					// This exception is thrown outside the try block, so callers see the mask type
					// rather than the generic wrapper.
					throw new IncompatibleMaskTypeException(maskType, "Could not apply " + m_maskTypeName + " mask");
				}

				// Step 2 if it's a singular mask, see if it can't be reshaped

				try
				{
					// Step 2a get mask density, it's extremely rare but masks can be constant, the mask of a pinned top level mask adjustment is a good example.

					GetMaskIsConstantAndDensityIfNotAlreadySet();

					// These are the target dimensions the reshaped mask is sized to.
					Int32 newImageWidth = argDestinationVariant.ImageDimensions.Width;
					Int32 newImageHeight = argDestinationVariant.ImageDimensions.Height;

					// A constant mask carries no spatial content, so a new mask matching the
					// destination image, filled with the copied density, is used instead of
					// reshaping the source.
					if (m_isMaskConstant.Value && argDestinationVariant.CoreImage != null)
					{
						LocalAdjustmentsMaskHandle maskToClone = LocalAdjustmentsMask.CreateMaskCompatibleWithImage(argDestinationVariant.CoreImage, CoreCloneMethod.None, null, "PasteToStyleLayer").GetHandle();

						if (maskToClone == null)
							throw new NullReferenceException(m_maskTypeName + " mask handle was null when creating mask for IC_MaskHomogenize");
						ImgCoreDll.IC_MaskHomogenize(maskToClone, out maskToClone, m_maskDensity.Value);

						LocalAdjustmentsMask constantMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(maskToClone, LocalAdjustmentsMask.GeneratedMaskContentsType.None, new LocalAdjustmentsMask.SkinMaskType());
						m_setMask(argDestinationVariant.RetouchingLayers, constantMask);

					}
					else
					{
						// Step 2b reshape mask
						LocalAdjustmentsMask outMask = CreateMaskWithReshape(sourceMaskHandle, transformMode, ImgCore.IC_MaskReshapeMode.NoChecks, newImageWidth, newImageHeight);
						m_setMask(argDestinationVariant.RetouchingLayers, outMask);
					}

				}
				catch (Exception)
				{
					// Any failure in reshape or creation is wrapped with the destination file
					// path. The inner exception is replaced, so the original cause is not kept.
					Exception exception = new Exception("Description: The mask is incompatible with the variant" + Environment.NewLine + "File: " + argDestinationVariant.CoreImage?.FullpathFilename);
					throw new Exception("Could not apply " + m_maskTypeName + " mask", exception);
				}
			}
			else
			{
				LocalAdjustmentsMask resultantMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(sourceMaskHandle, m_generatedMaskContents, m_skinMaskOptions);
				m_setMask(argDestinationVariant.RetouchingLayers, resultantMask);
			}
		}

		private LocalAdjustmentsMask CreateMaskWithReshape(LocalAdjustmentsMaskHandle argMaskHandle, ImgCore.IC_MaskReshapeTransform argTransformMode, ImgCore.IC_MaskReshapeMode argReshapeMode, Int32 argDestinationWidth, Int32 argDestinationHeight)
		{
			LocalAdjustmentsMaskHandle outMask;
			// The mask is not shifted: both offsets are zero, and NoChecks is passed as the
			// reshape mode.
			ImgCoreDll.IC_MaskReshape(argMaskHandle, argDestinationWidth, argDestinationHeight, c_shapemove_x, c_shapemove_y, argTransformMode, argReshapeMode, out outMask);
			return LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(outMask, m_generatedMaskContents, m_skinMaskOptions);
		}

		/// <summary>
		/// Pastes the specified mask into the specified variant with style data
		/// </summary>
		/// <param name="argTargetLayer">Destination variant where to save the local adjustments</param>
        /// <param name="argAddStandAloneStyleData">UNUSED</param>
		/// <remarks>
		/// The mask cannot be pasted to a style by itself, it is saved under the recipe data in the default layer. Hence to paste to a style, you have to paste on the default layer with the style activated.
		/// </remarks>
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			// protection/clarity masks can't do this, the data is stored in the default layer and not as part of a style
			Log.LogLineAndDebugFail("AdjustmentsClipboardProtectionMaskEntry Is not applicable to a style");
		}

		#endregion

		/// <summary>
		/// Both fields are guaranteed non-null on return, which makes .Value safe to use at the
		/// call site.
		/// </summary>
		[MemberNotNull(nameof(m_isMaskConstant))]
		[MemberNotNull(nameof(m_maskDensity))]
		private void GetMaskIsConstantAndDensityIfNotAlreadySet()
		{
			// With no copied handle, the mask is treated as constant with zero density.
			if (m_copiedMaskHandle == null)
			{
				m_isMaskConstant = true;
				m_maskDensity = 0;
			}
			else
			{
				// The result is cached, so IsMaskConstant runs at most once per copied handle. A
				// later Copy clears the cache.
				if (!m_isMaskConstant.HasValue || !m_maskDensity.HasValue)
				{
					m_isMaskConstant = MaskBasicOperations.IsMaskConstant(m_copiedMaskHandle, out Single maskDensity);
					m_maskDensity = maskDensity;
				}
			}
		}
	}
}
