/*
 * Undoable command that assigns one retouching mask, with its crop rectangle and UUID, to a
 * retouching layer, and puts the previous mask back on undo. Do records the layer's current mask,
 * crop and UUID for the given mask type, then hands the old mask to a caller-supplied swapper that
 * may move it to disk. Undo reads the mask back from that swapper, or falls back to the in-memory
 * reference when swapping failed. For the two skin tone types, Undo also records the layer's and
 * parent variant's default chroma so a later Do can reapply them. Two static switches map each
 * mask type to its crop and UUID properties.
 */
using System;
using ImgCore;
using ALLATO.Common;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.LocalAdjustments.UndoSupport;
using ALLATO.Framework;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching.UndoSupport
{
    internal class AssignRetouchingMaskAction : IUndoableAction
    {
        private readonly CoreRetouchingLayer m_layer;
        private readonly IC_RetouchingMaskType m_maskType;
        private readonly LocalAdjustmentsMask m_newMask;
        private readonly System.Drawing.RectangleF m_newCrop;
        /// <summary>
        /// May be null and is applied as given, so assigning null clears the UUID for this type.
        /// </summary>
        private readonly Guid? m_newGuid;

        /// <summary>
        /// Keeps the previous mask as an in-memory reference even after a successful swap to disk;
        /// Undo falls back to it.
        /// </summary>
        private LocalAdjustmentsMask m_oldMask;
        private System.Drawing.RectangleF? m_oldCrop;
        private Guid? m_oldGuid;
        /// <summary>
        /// Both stay null until the first Undo of a skin tone action, so the first Do changes no
        /// chroma defaults.
        /// </summary>
        private ColorRGB? m_layerDefaultChroma;
        private ColorRGB? m_variantDefaultChroma;

        /// <summary>
        /// Factory turning the old mask into a swapper; it may return null, which Do treats like a
        /// failed swap.
        /// </summary>
        private readonly Func<LocalAdjustmentsMask, IObjectToDiskSwapper<SerializableLocalAdjustmentsMask>> m_createObjectToDiskSwapper;
        /// <summary>
        /// Non-null only between a successful swap in Do and the matching restore in Undo or a
        /// disposal.
        /// </summary>
        private IObjectToDiskSwapper<SerializableLocalAdjustmentsMask> m_maskSwapper;

        public AssignRetouchingMaskAction(
            CoreRetouchingLayer argLayer,
            IC_RetouchingMaskType argMaskType,
            LocalAdjustmentsMask argNewMask,
            System.Drawing.RectangleF argNewCrop,
            Guid? argNewGuid,
            Func<LocalAdjustmentsMask, IObjectToDiskSwapper<SerializableLocalAdjustmentsMask>> argCreateObjectToDiskSwapper)
        {
            // The layer is the only argument checked for null; mask, crop, UUID and factory are
            // stored as given.
            m_layer = argLayer ?? throw new ArgumentNullException(nameof(argLayer));
            m_maskType = argMaskType;
            m_newMask = argNewMask;
            m_newCrop = argNewCrop;
            m_newGuid = argNewGuid;
            m_createObjectToDiskSwapper = argCreateObjectToDiskSwapper;
        }

        /// <summary>
        /// Uses the enum name, e.g. TeethWhitening gives "Assign TeethWhitening Mask".
        /// </summary>
        public string Name => $"Assign {m_maskType} Mask";

        public bool CanUndo => true;

        public void Do()
        {
            // Old state is read on every Do, not once, so a redo after Undo records whatever Undo
            // restored.
            m_oldMask = m_layer.GetMaskWithType(m_maskType);
            m_oldCrop = m_layer.GetMaskCropWithType(m_maskType);
            m_oldGuid = GetGuidForType(m_layer, m_maskType);

            // Swap to disk
            if (m_oldMask != null)
            {
                // A swapper is made only when there was an old mask; with none, Undo later sets
                // the slot back to null.
                m_maskSwapper = m_createObjectToDiskSwapper(m_oldMask);

                // On a null swapper or a failed swap the error is logged and the swapper dropped,
                // leaving Undo to use the in-memory m_oldMask.
                if (m_maskSwapper == null || !m_maskSwapper.TrySwapToDisk())
                {
                    Log.LogLineAndDebugFail("ERROR Failed when swapping mask to disk as part of AssignRetouchingMaskAction.");
                    DisposeMaskSwapper();
                }
            }

            m_layer.SetMaskWithType(m_maskType, m_newMask);
            // For mask types without a case in SetMaskPropertiesForType only the mask itself
            // changes; crop and UUID stay as they were.
            SetMaskPropertiesForType(m_layer, m_maskType, m_newCrop, m_newGuid);

            // The chroma values come from the preceding Undo; e.g. Do, Undo, Do on FaceSkinTone
            // reapplies on the second Do the defaults that Undo captured before reverting the
            // mask.
            if (IsSkinToneMaskType)
            {
                // Restore default chroma for skin tone mask types
                if (m_layerDefaultChroma != null) 
                    m_layer.AllSkinToneUniformityChromaDefault = m_layerDefaultChroma;
                // The variant default is written only when the layer has a parent variant at this
                // point.
                if (m_variantDefaultChroma != null && m_layer.ParentVariant != null) 
                    m_layer.ParentVariant.AllSkinToneUniformityChromaDefault = m_variantDefaultChroma;
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failed undo may leave the layer partly
        /// reverted instead of throwing to the caller.
        /// </summary>
        public void Undo()
        {
            try
            {
                if (IsSkinToneMaskType)
                {
                    // Captured before the mask is reverted, so these are the defaults in effect
                    // with the new mask, which a redo then restores.
                    m_layerDefaultChroma = m_layer.AllSkinToneUniformityChromaDefault;
                    m_variantDefaultChroma = m_layer.ParentVariant?.AllSkinToneUniformityChromaDefault;
                }

                // Fetch serializable from reserved memory or disk
                if (m_maskSwapper != null && m_maskSwapper.TryGetValue(out var serializableLocalAdjustmentsMask))
                {
                    var oldMask = LocalAdjustmentsMaskSerializer.ConvertFromSerializable(serializableLocalAdjustmentsMask);
                    m_layer.SetMaskWithType(m_maskType, oldMask);
                    // The swapper is released after one successful restore; the next Do makes a
                    // fresh one from the mask current at that time.
                    DisposeMaskSwapper();
                }
                else
                {
                    m_layer.SetMaskWithType(m_maskType, m_oldMask);
                }

                // Restores the nullable crop captured in Do, so a layer that had no crop gets null
                // back rather than an empty rectangle.
                SetMaskPropertiesForType(m_layer, m_maskType, m_oldCrop, m_oldGuid);
            }
            catch (Exception ex)
            {
                Log.LogLineAndDebugFail($"AssignRetouchingMaskAction Undo failed: {ex}");
            }
        }

        /// <summary>
        /// Only swappers that implement IDisposable are disposed; the field is cleared either way
        /// so a released swapper is never read again.
        /// </summary>
        private void DisposeMaskSwapper()
        {
            (m_maskSwapper as IDisposable)?.Dispose();
            m_maskSwapper = null;
        }

        /// <summary>
        /// Only FaceSkinTone and BodySkinTone trigger the chroma default handling in Do and Undo.
        /// </summary>
        private bool IsSkinToneMaskType => m_maskType is IC_RetouchingMaskType.FaceSkinTone 
                                           or IC_RetouchingMaskType.BodySkinTone;

        /// <summary>
        /// Paired mask types share one UUID slot: FaceSkinEvening and SkinSmoothing read
        /// SkinEveningMaskUUID, SpotCleaning and BlemishRemoval read BlemishRemovalMaskUUID. Any
        /// unlisted type yields null.
        /// </summary>
        private static Guid? GetGuidForType(CoreRetouchingLayer argLayer, IC_RetouchingMaskType argType)
        {
            switch (argType)
            {
                case IC_RetouchingMaskType.DarkCirclesReduction: return argLayer.DarkCirclesReductionMaskUUID;
                case IC_RetouchingMaskType.FaceSkinEvening:
                case IC_RetouchingMaskType.IC_RetouchingMaskType_SkinSmoothing: return argLayer.SkinEveningMaskUUID;
                case IC_RetouchingMaskType.FaceSculpting: return argLayer.FaceSculptingMaskUUID;
                case IC_RetouchingMaskType.IC_RetouchingMaskType_SpotCleaning:
                case IC_RetouchingMaskType.BlemishRemoval: return argLayer.BlemishRemovalMaskUUID;
                case IC_RetouchingMaskType.TeethWhitening: return argLayer.TeethWhiteningMaskUUID;
                case IC_RetouchingMaskType.EyeBrightLeftIris: return argLayer.EyeBrightLeftIrisMaskUUID;
                case IC_RetouchingMaskType.EyeBrightLeftSclra: return argLayer.EyeBrightLeftScleraMaskUUID;
                case IC_RetouchingMaskType.EyeBrightRightIris: return argLayer.EyeBrightRightIrisMaskUUID;
                case IC_RetouchingMaskType.EyeBrightRightSclra: return argLayer.EyeBrightRightScleraMaskUUID;
                case IC_RetouchingMaskType.IC_RetouchingMaskType_BodySkinSmoothing: return argLayer.BodySkinEveningMaskUUID;
                case IC_RetouchingMaskType.FaceSkinTone: return argLayer.FaceSkinToneMaskUUID;
                case IC_RetouchingMaskType.BodySkinTone: return argLayer.BodySkinToneMaskUUID;
                default: return null;
            }
        }

        /// <summary>
        /// Mirrors GetGuidForType case for case, writing crop and UUID together; unlisted types
        /// match no case and change nothing, so the null UUID recorded for them is never written
        /// back.
        /// </summary>
        private static void SetMaskPropertiesForType(CoreRetouchingLayer argLayer, IC_RetouchingMaskType argType,
            System.Drawing.RectangleF? argCrop, Guid? argGuid)
        {
            switch (argType)
            {
                case IC_RetouchingMaskType.DarkCirclesReduction:
                    argLayer.DarkCirclesReductionMaskCrop = argCrop;
                    argLayer.DarkCirclesReductionMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.FaceSkinEvening:
                case IC_RetouchingMaskType.IC_RetouchingMaskType_SkinSmoothing:
                    argLayer.SkinEveningMaskCrop = argCrop;
                    argLayer.SkinEveningMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.FaceSculpting:
                    argLayer.FaceSculptingMaskCrop = argCrop;
                    argLayer.FaceSculptingMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.IC_RetouchingMaskType_SpotCleaning:
                case IC_RetouchingMaskType.BlemishRemoval:
                    argLayer.BlemishRemovalMaskCrop = argCrop;
                    argLayer.BlemishRemovalMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.TeethWhitening:
                    argLayer.TeethWhiteningMaskCrop = argCrop;
                    argLayer.TeethWhiteningMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.EyeBrightLeftIris:
                    argLayer.EyeBrightLeftIrisMaskCrop = argCrop;
                    argLayer.EyeBrightLeftIrisMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.EyeBrightLeftSclra:
                    argLayer.EyeBrightLeftScleraMaskCrop = argCrop;
                    argLayer.EyeBrightLeftScleraMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.EyeBrightRightIris:
                    argLayer.EyeBrightRightIrisMaskCrop = argCrop;
                    argLayer.EyeBrightRightIrisMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.EyeBrightRightSclra:
                    argLayer.EyeBrightRightScleraMaskCrop = argCrop;
                    argLayer.EyeBrightRightScleraMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.IC_RetouchingMaskType_BodySkinSmoothing:
                    argLayer.BodySkinEveningMaskCrop = argCrop;
                    argLayer.BodySkinEveningMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.FaceSkinTone:
                    argLayer.FaceSkinToneMaskCrop = argCrop;
                    argLayer.FaceSkinToneMaskUUID = argGuid;
                    break;
                case IC_RetouchingMaskType.BodySkinTone:
                    argLayer.BodySkinToneMaskCrop = argCrop;
                    argLayer.BodySkinToneMaskUUID = argGuid;
                    break;
            }
        }
    }
}
