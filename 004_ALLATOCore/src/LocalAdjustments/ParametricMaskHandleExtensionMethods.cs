/*
 * Reads gradient parameters and mask types from mask handles and rasterizes masks through native
 * ImgCore calls. Before reading, it resolves a composite mask to one of its submasks. Rasterizing
 * goes through PerformOperationOnMainMask, which picks the submask, runs the native call and
 * rebuilds the composite. The gradient getters read from SubmaskList.HandleToWorkOn, while the
 * type query follows the SelectedSubmaskIndex metadata. Failures are logged and come back as null
 * or Undefined instead of being thrown.
 */
using System.Linq;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Framework;
using ALLATO.Framework.Drawing;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.LocalAdjustments;

namespace ALLATO.Core.LocalAdjustments;

internal static class ParametricMaskHandleExtensionMethods
{
    /// <summary>
    /// Public method to turn the input mask into a non-parametric (editable) mask.
    /// </summary>
    /// <param name="argHandle"></param>
    /// <param name="argAffectMainMaskIfNoSubmaskSelected"></param>
    /// <param name="argResult"></param>
    /// <returns></returns>
    internal static IC_Result RasterizeMask(this LocalAdjustmentsMaskHandle argHandle, bool argAffectMainMaskIfNoSubmaskSelected, out LocalAdjustmentsMaskHandle argResult)
    {
        // IC_MaskRasterize matches the MaskOperationCallback signature, so it is passed directly.
        // With the flag set and no submask selected, the root mask itself is rasterized and no
        // composite rebuild follows.
        return argHandle.PerformOperationOnMainMask(nameof(RasterizeMask), out argResult, ImgCoreDll.IC_MaskRasterize, argAffectMainMaskIfNoSubmaskSelected);
    }

    internal static IC_RadialGradientParameters? GetRadialMaskParameters(this LocalAdjustmentsMaskHandle argMaskHandle)
    {
        if (argMaskHandle != null && !argMaskHandle.IsInvalid)
        {
            var masks = new SubmaskList(argMaskHandle);
            // This is the first submask of a composite, not the selected one, and the handle
            // itself for a non-composite mask.
            var handleToWorkOn = masks.HandleToWorkOn;

            if (handleToWorkOn == null)
            {
                Log.LogLineAndDebugFail("Error: " + nameof(GetRadialMaskParameters) + " failed because handleToWorkOn is null");
                return null;
            }

            IC_Result result = ImgCoreDll.IC_MaskRadialGradientGet(handleToWorkOn, out IC_RadialGradientParameters outParams);

            // A failing native call gives null without logging, unlike the invalid-handle case.
            if (result == IC_Result.resOK)
                return outParams;
        }
        else
            Log.LogLineAndDebugFail("Error: " + nameof(GetRadialMaskParameters) + " failed because handle is null or invalid");

        return null;
    }

    internal static IC_LinearGradientParameters? GetLinearGradientMaskParameters(this LocalAdjustmentsMaskHandle argMaskHandle)
    {
        if (argMaskHandle != null && !argMaskHandle.IsInvalid)
        {
            var masks = new SubmaskList(argMaskHandle);
            var handleToWorkOn = masks.HandleToWorkOn;

            if (handleToWorkOn == null)
            {
                Log.LogLineAndDebugFail("Error: " + nameof(GetLinearGradientMaskParameters) + " failed because handleToWorkOn is null");
                return null;
            }

            // A native result other than resOK also gives null without logging here.
            IC_Result result = ImgCoreDll.IC_MaskLinearGradientGet(handleToWorkOn, out IC_LinearGradientParameters outParams);

            if (result == IC_Result.resOK)
                return outParams;
        }
        else
            Log.LogLineAndDebugFail("Error: " + nameof(GetLinearGradientMaskParameters) + " failed because handle is null or invalid");

        return null;
    }

    internal static CoreParametricMaskType GetParametricMaskType(this LocalAdjustmentsMaskHandle argMaskHandle)
    {
        var masks = new SubmaskList(argMaskHandle);

        // if there are submasks, the param mask type should share the type of the selected submask (or
        // the main one, if none was selected)

        var handleToTest = argMaskHandle;

        // Without the metadata, the handle itself is tested. An index of -1 with submasks falls
        // back to the first submask. With no submasks, or an index past the end,
        // ElementAtOrDefault gives null and the result is Undefined. Example: index 2 with three
        // submasks tests the third.
        if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argMaskHandle, "SelectedSubmaskIndex", out int maskIndex) && masks is not null)
        {
            var index = maskIndex == -1 && masks.Any() ? 0 : maskIndex;
            handleToTest = masks.ElementAtOrDefault(index);
        }

        var myMaskType = handleToTest?.GetImageCoreMaskType();
        
        // A composite or rasterized type maps to NonParametric, which IsParametricMask treats as
        // false.
        if (myMaskType.HasValue)
            return CoreParametricMaskTypeConverter.ConvertToParametricMaskType(myMaskType.Value);

        return CoreParametricMaskType.Undefined;
    }

    internal static bool IsParametricMask(this LocalAdjustmentsMaskHandle argMaskHandle)
    {
        return argMaskHandle.GetParametricMaskType().IsParametric();
    }
}
