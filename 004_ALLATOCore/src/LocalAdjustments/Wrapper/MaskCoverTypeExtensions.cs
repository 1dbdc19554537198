/*
 * Classifies ImgCore cover types, treating each quick type the same as its normal counterpart, and
 * converts them to CoreCloneMethod. The conversion drops the quick distinction. For example,
 * maskCoverCloneQuick becomes Clone, and ToImageCore turns Clone back into maskCoverClone, not
 * into the quick type.
 */
using System;

namespace ALLATO.Core.LocalAdjustments.Wrapper
{
  using ImgCore;

  internal static class MaskCoverTypeExtensions
  {
    internal static bool IsAdjustmentMask(this IC_MaskCoverType argMaskType)
    {
      return argMaskType == IC_MaskCoverType.maskCoverNone;
    }

    internal static bool IsCloneMask(this IC_MaskCoverType argMaskType)
    {
      return argMaskType == IC_MaskCoverType.maskCoverClone || argMaskType == IC_MaskCoverType.maskCoverCloneQuick;
    }
    
    internal static bool IsHealMask(this IC_MaskCoverType argMaskType)
    {
      return argMaskType == IC_MaskCoverType.maskCoverHeal || argMaskType == IC_MaskCoverType.maskCoverHealQuick;
    }
    
    /// <summary>
    /// A type outside the five known ones makes every predicate here return false.
    /// </summary>
    internal static bool IsRepairLayerMask(this IC_MaskCoverType argMaskType)
    {
      return IsCloneMask( argMaskType) || IsHealMask( argMaskType);
    }
    
    /// <summary>
    /// Unlike the predicates, an unknown type throws ArgumentOutOfRangeException instead of
    /// yielding a value.
    /// </summary>
    internal static CoreCloneMethod ToCoreType(this IC_MaskCoverType argMaskCoverType)
    {
      switch (argMaskCoverType)
      {
        case IC_MaskCoverType.maskCoverNone:
          return CoreCloneMethod.None;
        case IC_MaskCoverType.maskCoverClone:
        case IC_MaskCoverType.maskCoverCloneQuick:
          return CoreCloneMethod.Clone;
        case IC_MaskCoverType.maskCoverHeal:
        case IC_MaskCoverType.maskCoverHealQuick:
          return CoreCloneMethod.Heal;
        default:
          throw new ArgumentOutOfRangeException("Unknown CoreCloneMethod");
      }
    }
  }
}
