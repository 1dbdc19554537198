/*
 * Classifies CoreCloneMethod values as adjustment or repair masks and maps them to ImgCore cover
 * types.
 */
using System;

namespace ALLATO.Core.LocalAdjustments.Wrapper
{
  using ImgCore;

  public static class CoreCloneMethodExtensions
  {
    public static bool IsAdjustmentLayerMask(this CoreCloneMethod argMaskType)
    {
      return argMaskType == CoreCloneMethod.None;
    }
   
    public static bool IsRepairLayerMask(this CoreCloneMethod argMaskType)
    {
      return argMaskType == CoreCloneMethod.Clone || argMaskType == CoreCloneMethod.Heal;
    }
    
    /// <summary>
    /// Always produces a non-quick cover type: None, Clone and Heal map to their plain
    /// counterparts. Any other value throws ArgumentOutOfRangeException.
    /// </summary>
    internal static IC_MaskCoverType ToImageCore(this CoreCloneMethod argNewMethod)
    {
      switch (argNewMethod)
      {
        case CoreCloneMethod.None:
          return IC_MaskCoverType.maskCoverNone;
        case CoreCloneMethod.Clone:
          return IC_MaskCoverType.maskCoverClone;
        case CoreCloneMethod.Heal:
          return IC_MaskCoverType.maskCoverHeal;
        default:
          throw new ArgumentOutOfRangeException(nameof(argNewMethod));
      }
    }
    
  
  }
}
