/*
 * True only for linear and radial gradients; NonParametric, Undefined and every other value give
 * false.
 */
using ALLATO.Core.LocalAdjustments.Wrapper.Types;

namespace ALLATO.Core.LocalAdjustments.Wrapper;

public static class CoreParametricMaskTypeExtensions
{
    public static bool IsParametric(this CoreParametricMaskType argMaskType)
    {
        return ((argMaskType == CoreParametricMaskType.LinearGradient) ||
             (argMaskType == CoreParametricMaskType.RadialGradient));
    }
}
