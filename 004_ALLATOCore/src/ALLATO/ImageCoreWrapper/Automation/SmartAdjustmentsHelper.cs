/*
 * Extension helpers feed a variant's core image into a smart-adjustments calculator and turn the
 * calculator's stored result back into a PropertySet. A caller first runs AppendVariant, which
 * registers the image under the variant's UUID, and then runs GetSmartAdjustmentsForVariant, which
 * looks the result up by that same UUID. CalculatedSmartAdjustmentsForSingleVariant does both
 * steps with a temporary calculator. Missing images and image-operation failures are logged and
 * end in false or an empty PropertySet rather than an exception.
 */
#pragma warning disable MA0048
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.ImageCoreWrapper.Automation;

public static class SmartAdjustmentsHelper
{
    /// <summary>
    /// Returns false without calling the calculator when the variant has no image handle, and also
    /// when AppendImage throws an image-operation exception; it returns true only after a
    /// successful append.
    /// </summary>
    public static bool AppendVariant(this ISmartAdjustmentsCalculator argSmartAdjCalculator,
                                                   ICoreVariant argTargetVariant)
    {
        IImageCoreImage? image = argTargetVariant.CoreImage.Handle;

        if (image == null)
        {
            Log.LogLineAndDebugFail("Missing image when calculating smart adjustments for variant.");
            return false;
        }

        try
        {
            argSmartAdjCalculator.AppendImage(argTargetVariant.UUID,
                                              image,
                                              argTargetVariant.GetProcessSettingsNoLocalAdjLayers(true));
            return true;
        }
        catch (ImageCoreImageOperationException)
        {
            Log.LogLine(Log.TraceLevel.Warning,
                        Log.TraceTag.SmartAdjustments,
                        "Can't calculate smart adjustments for " + (argTargetVariant.CoreImage.FileName ?? "null"));
            return false;
        }
    }

    public static PropertySet GetSmartAdjustmentsForVariant(this ISmartAdjustmentsCalculator argSmartAdjCalculator,
                                                            ICoreVariant argTargetVariant)
    {
        // The lookup key is the UUID used by AppendVariant, so AppendVariant must run on the same
        // calculator first for a result to exist.
        SmartAdjustmentsResult? result = argSmartAdjCalculator.GetResultForId(argTargetVariant.UUID);

        if (result == null)
            return new PropertySet();

        // The calculator itself is passed as the key sequence, so the keys it enumerates decide
        // which optional values appear.
        return ConvertSmartAdjustmentsResultToPropertySet(result, argSmartAdjCalculator);
    }

    public static PropertySet CalculatedSmartAdjustmentsForSingleVariant(ICoreVariant   argV,
                                                                         McSmartAdjustments argSmartAdjustments)
    {
        try
        {
            // The using declaration disposes the calculator when the try block exits, whether it
            // returns or throws.
            using var smartAdjustmentsCalculator = new SmartAdjustmentsCalculator(argSmartAdjustments);

            // The bool result is not inspected; a null result in the lookup below yields an empty
            // PropertySet.
            smartAdjustmentsCalculator.AppendVariant(argV);

            return smartAdjustmentsCalculator.GetSmartAdjustmentsForVariant(argV);
        }
        catch (ImageCoreImageOperationException ex)
        {
            Log.LogExceptionAndDebugFail(ex, message: "Failed to calculate smart adjustments for single variant");
            return new PropertySet();
        }
    }

    public static PropertySet ConvertSmartAdjustmentsResultToPropertySet(SmartAdjustmentsResult argCalculatedSmartAdjustments,
                                                                         IEnumerable<SmartAdjustmentKey> argKeys)
    {
        var result = new PropertySet();

        // Exposure and white balance are written only when their key is present; for example, keys
        // {Exposure} give Exposure plus the two face probabilities, with no WhiteBalance.
        if (argKeys.Contains(SmartAdjustmentKey.kSmartAdjustmentKey_Exposure))
            result.SetValue<float>("Exposure", argCalculatedSmartAdjustments.Exposure);

        if (argKeys.Contains(SmartAdjustmentKey.kSmartAdjustmentKey_WhiteBalance))
            result.SetValue<ColorRGB>("WhiteBalance", argCalculatedSmartAdjustments.WhiteBalance);

        // Both face probabilities are written whatever the keys, so even an empty key list gives a
        // set with two entries.
        result.SetValue<float>("SourceFaceProbability", argCalculatedSmartAdjustments.SourceFaceProbability);
        result.SetValue<float>("TargetFaceProbability", argCalculatedSmartAdjustments.TargetFaceProbability);

        return result;
    }
}
