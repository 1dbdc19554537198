using ImgCore;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;

namespace ALLATO.Core.LocalAdjustments.Wrapper;

/// <summary>
/// There is a type CoreParametricMaskType in ImageCoreWrapper that mirrors ImageCore.IC_MaskType.
/// I know; it's confusing. This file is doing type conversion between the two.
/// </summary>
public static class CoreParametricMaskTypeConverter
{
    /// <summary>
    /// Every engine type not listed here, including Composite, maps to Undefined.
    /// </summary>
    public static CoreParametricMaskType ConvertToParametricMaskType(IC_MaskType argMaskType)
    {
        switch (argMaskType)
        {
            case var _ when argMaskType == IC_MaskType.LinearGradient:
                return CoreParametricMaskType.LinearGradient;

            case var _ when argMaskType == IC_MaskType.RadialGradient:
                return CoreParametricMaskType.RadialGradient;

            case var _ when argMaskType == IC_MaskType.Rasterized:
            case var _ when argMaskType == IC_MaskType.Composite:
                return CoreParametricMaskType.NonParametric; // While these types can be parametric (i.e., a composite
                                                             // of two radial gradients), it's outside the supported
                                                             // scope of the product to handle that.

            default:
                return CoreParametricMaskType.Undefined;
        }
    }
}
