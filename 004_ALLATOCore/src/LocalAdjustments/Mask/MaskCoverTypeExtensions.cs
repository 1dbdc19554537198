/*
 * Sorts mask cover types into adjustment, clone and heal groups, so callers can test a mask's role
 * without listing enum values themselves.
 */
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    public static class MaskCoverTypeExtensions
    {
        public static bool IsAdjustmentMask(this IC_MaskCoverType argMaskType)
        {
            return (argMaskType == IC_MaskCoverType.IC_MASK_COVER_TYPE_BRUSH_ON_IMAGE);
        }

        public static bool IsCloneMask(this IC_MaskCoverType argMaskType)
        {
            // Both blend brush variants count as clone masks.
            return (argMaskType == IC_MaskCoverType.IC_MASK_COVER_TYPE_BRUSH_ON_BLEND
                    || argMaskType == IC_MaskCoverType.IC_MASK_COVER_TYPE_BRUSH_ON_BLEND_2);
        }

        public static bool IsHealMask(this IC_MaskCoverType argMaskType)
        {
            return (argMaskType == IC_MaskCoverType.IC_MASK_COVER_TYPE_HEAL_BLEND
                    || argMaskType == IC_MaskCoverType.IC_MASK_COVER_TYPE_HEAL_BLEND_2);
        }

        /// <summary>
        /// Repair layers are exactly the clone and heal types, so any type added to either check is
        /// included here as well.
        /// </summary>
        public static bool IsRepairLayerMask(this IC_MaskCoverType argMaskType)
        {
            return IsCloneMask(argMaskType) || IsHealMask(argMaskType);
        }
    }
}
