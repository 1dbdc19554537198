using System.Drawing;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// Makes empty masks for local adjustment and repair layers.
/// </summary>
public static class MaskHandleFactory
{
    /// <summary>
    /// An empty mask of the given size; a clone or heal cover type makes it a repair mask.
    /// </summary>
    public static LocalAdjustmentsMaskHandle Create(int argWidth, int argHeight, IC_MaskCoverType argCoverType)
    {
        LocalAdjustmentsMaskHandle mask = LocalAdjustmentsMaskHandle.Create(new Size(argWidth, argHeight));
        if (mask == null)
            throw new IcException(nameof(ImgCoreDll.IC_MaskCreate), IC_Result.resMaskError, $"{argWidth}x{argHeight}");
        if (argCoverType == IC_MaskCoverType.maskCoverNone)
            return mask;

        using (mask)
        {
            IcException.ThrowOnError(ImgCoreDll.IC_MaskCoverSetType(mask, out LocalAdjustmentsMaskHandle covered, argCoverType), nameof(ImgCoreDll.IC_MaskCoverSetType), nameof(Create));
            return covered;
        }
    }
}
