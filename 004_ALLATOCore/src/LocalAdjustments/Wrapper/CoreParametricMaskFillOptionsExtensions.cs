/*
 * Converts the fill option enum between the native ImgCore type and the wrapper type, logging any
 * value it cannot map. The two directions fall back differently: reading from ImgCore yields
 * Undefined, while writing to ImgCore always yields a valid native value.
 */
using ImgCore;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Framework;

namespace ALLATO.Core.LocalAdjustments.Wrapper;

/// <summary>
/// There is a type CoreParametricMaskFillOptions in ImageCoreWrapper that mirrors ImageCore.IC_ParametricMaskFillOptions.
/// I know; it's confusing. This file is doing type conversion between the two.
/// </summary>
public static class CoreParametricMaskFillOptionsExtensions
{
    public static CoreParametricMaskFillOptions ToCoreType(this IC_ParametricMaskFillOptions argIcFillOptions)
    {
        switch (argIcFillOptions)
        {
            case IC_ParametricMaskFillOptions.CenterFromFullToNone:
                return CoreParametricMaskFillOptions.CenterFromFullToNone;

            case IC_ParametricMaskFillOptions.CenterFromNoneToFull:
                return CoreParametricMaskFillOptions.CenterFromNoneToFull;
        }

        // Reached for any native value other than the two handled above.
        Log.LogLineAndDebugFail($"Unknown {nameof(IC_ParametricMaskFillOptions)}: " + argIcFillOptions.ToString());
        return CoreParametricMaskFillOptions.Undefined;
    }

    public static IC_ParametricMaskFillOptions ToImageCore(this CoreParametricMaskFillOptions argCoreFillOptions)
    {
        switch (argCoreFillOptions)
        {
            case CoreParametricMaskFillOptions.CenterFromFullToNone:
                return IC_ParametricMaskFillOptions.CenterFromFullToNone;

            case CoreParametricMaskFillOptions.CenterFromNoneToFull:
                return IC_ParametricMaskFillOptions.CenterFromNoneToFull;

            case CoreParametricMaskFillOptions.Undefined:
                // Undefined has no native counterpart, so it falls through to the default returned
                // below.
                Log.LogLineAndDebugFail($"WARNING! {nameof(CoreParametricMaskFillOptions)} of type Undefined was passed. Converted to default value for ImageCore. This should never happen");
                break;

            default:
                Log.LogLineAndDebugFail($"Unknown {nameof(CoreParametricMaskFillOptions)}: " + argCoreFillOptions.ToString());
                break;
        }

        // This is the fallback for Undefined and unknown values, so a round trip turns Undefined
        // into CenterFromFullToNone.
        return IC_ParametricMaskFillOptions.CenterFromFullToNone;
    }
}
