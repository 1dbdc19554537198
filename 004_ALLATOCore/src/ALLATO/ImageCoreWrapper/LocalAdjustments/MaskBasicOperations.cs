using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// What a mask is, as the engine tells it: its cover (an adjustment, clone or heal mask) and
/// whether it is one value all over.
/// </summary>
public static class MaskBasicOperations
{
    public static CoreCloneMethod GetMaskType(LocalAdjustmentsMaskHandle argMask)
    {
        IcException.ThrowOnError(ImgCoreDll.IC_MaskCoverGetType(argMask, out IC_MaskCoverType coverType), nameof(ImgCoreDll.IC_MaskCoverGetType), nameof(GetMaskType));
        return coverType.ToCoreType();
    }

    public static bool IsMaskConstant(LocalAdjustmentsMaskHandle argMask) => IsMaskConstant(argMask, out _);

    /// <summary>
    /// False for a missing mask or one the engine cannot judge; argDensity is then 0.
    /// </summary>
    public static bool IsMaskConstant(LocalAdjustmentsMaskHandle argMask, out float argDensity)
    {
        argDensity = 0f;
        if (argMask == null || argMask.IsInvalid)
            return false;
        return ImgCoreDll.IC_MaskIsConstant(argMask, out bool isConstant, out argDensity) == IC_Result.resOK && isConstant;
    }
}
