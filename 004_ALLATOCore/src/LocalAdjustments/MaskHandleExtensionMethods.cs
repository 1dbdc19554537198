using System;
using System.Linq;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
namespace ALLATO.Core.LocalAdjustments;

/// <summary>
/// This class contains extension methods for the Camera RAW classes LocalAdjustmentsMaskHandle
/// </summary>
public static class MaskHandleExtensionMethods
{
    /// <summary>
    /// Whether the mask is an adjustment, clone or heal mask.
    /// </summary>
    public static CoreCloneMethod GetMaskType(this LocalAdjustmentsMaskHandle argMaskHandle)
    {
        return ALLATO.ImageCoreWrapper.LocalAdjustments.MaskBasicOperations.GetMaskType(argMaskHandle);
    }

    /// <summary>
    /// Returns an IC_MaskType indicating the type of the mask handle.
    /// </summary>
    /// <param name="argMaskHandle"></param>
    /// <returns></returns>
    public static IC_MaskType? GetImageCoreMaskType(this LocalAdjustmentsMaskHandle argMaskHandle, bool argLogIfInvalid = true)
    {
        // A null or invalid handle yields null rather than throwing, so callers must handle a
        // missing type; it is logged unless the caller expects such handles.
        if (argMaskHandle != null && !argMaskHandle.IsInvalid)
        {
            IC_Result result = ImgCoreDll.IC_MaskGetType(argMaskHandle, out IC_MaskType outType);

            // Any non-OK result from the engine also yields null, without logging.
            if (result == IC_Result.resOK)
                return outType;
        }
        else if (argLogIfInvalid)
            Log.LogLineAndDebugFail("Error: " + nameof(GetImageCoreMaskType) + " failed because handle is null or invalid");

        return null;
    }

    /// <summary>
    /// Creates a luminance mask with the given parameters
    /// </summary>
    /// <param name="argMaskHandle"></param>
    /// <param name="argImageHandle"></param>
    /// <param name="argParameters"></param>
    /// <param name="argSelectedLocalAdjustmentIndex">Index of the selected local adjustment that has the current mask
    /// associated with it.</param>
    /// <param name="argProcessingSettings"></param>
    public static LocalAdjustmentsMaskHandle CreateLumaMask(this LocalAdjustmentsMaskHandle argMaskHandle,
        ImageCoreImageHandle argImageHandle,
        IC_MaskRangeParametersLuma argParameters,
        int argSelectedLocalAdjustmentIndex,
        ref IC_ProcessSettings argProcessingSettings)
    {
        // Unlike the getters, this method throws on a bad handle, so callers get an exception
        // instead of a null mask.
        if (argMaskHandle == null || argMaskHandle.IsInvalid)
        {
            Log.LogLineAndDebugFail("Error: " + nameof(CreateLumaMask) + " failed because handle is null or invalid");
            throw new IcException("CreateLumaMask", IC_Result.resMaskHandleError, "Mask handle is invalid");
        }

        // ThrowOnError turns any non-OK engine result into an exception, so reaching the return
        // means the computed mask came back with OK.
        IcException.ThrowOnError(
            ImgCoreDll.IC_MaskRangeLumaCompute(argMaskHandle, out LocalAdjustmentsMaskHandle result,
                argImageHandle, ref argProcessingSettings, ref argParameters, argSelectedLocalAdjustmentIndex),
            nameof(ImgCoreDll.IC_MaskRangeLumaCompute), nameof(CreateLumaMask));
        return result;
    }

    // This is a "poor man's mixin", as there is no polymorphism in extension methods. By passing
    // in a delegate and having PerformOperationOnMainMask do all the cleanup, we can have consistent
    // logic for all child masks and composite masks
    public delegate IC_Result MaskOperationCallback(
        LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput);

    /// <summary>
    /// Executes a callback passed in as argFunc on the composite master mask respecting AffectMainMask flag
    /// </summary>
    public static IC_Result PerformOperationOnMainMask(this LocalAdjustmentsMaskHandle argInputMask,
        string argOperationNameForLogging,
        out LocalAdjustmentsMaskHandle argOutputMask,
        MaskOperationCallback argFunc,
        bool argAffectMainMaskIfNoSubmaskSelected = false)
    {
        // The out value is null on every failure path and only set once the whole operation
        // succeeds.
        argOutputMask = null;

        // This dereferences argInputMask directly, so a null input throws here instead of being
        // reported.
        if (argInputMask.IsInvalid)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, default(Log.TraceTag),
                "Error: " + argOperationNameForLogging + " failed: Invalid argInputMask");

            MaskAnalyticsReporter.Instance.TrackEditFailedByInvalidInputMask(argOperationNameForLogging);
            return IC_Result.resMaskHandleError;
        }

        var masks = new SubmaskList(argInputMask);
        var selectedMaskIndex = -1;

        // With no stored index, -1 means no submask is selected.
        if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(argInputMask, "SelectedSubmaskIndex", out int selectedMaskIndexValue))
            selectedMaskIndex = selectedMaskIndexValue;

        bool updateComposite = false;
        LocalAdjustmentsMaskHandle handleToWorkOn = argInputMask;
        int indexToWorkOn = selectedMaskIndex;

        // empty composite masks are "created" when we run out of identical masks when performing
        // an operation like invert or clear image
        if (masks is not null && masks.Count() > 0)
        {
            // With no submask selected, the flag picks between editing the whole composite and
            // editing the first submask. When the first submask is edited, it is written back at
            // index 0 and the composite is rebuilt.
            if (selectedMaskIndex == -1)
            {
                handleToWorkOn = argAffectMainMaskIfNoSubmaskSelected ? argInputMask : masks?.HandleToWorkOn;
                updateComposite = !argAffectMainMaskIfNoSubmaskSelected; // in this mode we don't need to update the composite at the end
                indexToWorkOn = 0; // there will always be a submask we'll be changing
            }
            else
            {
                // ElementAt throws if the stored index is past the end of the extracted list, for
                // example when it is stale.
                handleToWorkOn = masks.ElementAt(selectedMaskIndex);
                updateComposite = true;
            }
        }

        // fallback option
        handleToWorkOn ??= argInputMask;

        // The composition settings are read before the callback so they can be reapplied if the
        // callback changes them on the edited submask.
        ImgCoreDll.IC_MaskCompositionGet(handleToWorkOn, out IC_MaskCompositionParameters parentParams);

        if (handleToWorkOn == null)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, default(Log.TraceTag),
                "Error: " + argOperationNameForLogging + " failed: Couldn't extract sub masks");

            MaskAnalyticsReporter.Instance.TrackEditFailedByExtractSubMasks(argOperationNameForLogging, argAffectMainMaskIfNoSubmaskSelected, IC_Result.resUnsupported);
            return IC_Result.resUnsupported;
        }

        // A null output counts as a failure even when the callback reports OK.
        var result = argFunc(handleToWorkOn, out LocalAdjustmentsMaskHandle subMaskOutput);

        if (subMaskOutput == null || result != IC_Result.resOK)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, default(Log.TraceTag),
                "Error: " + argOperationNameForLogging +
                " failed: Callback operation failed: " + ImgCoreDll.ICS_ResultToString(result));

            MaskAnalyticsReporter.Instance.TrackEditFailedByCallbackOperationFailed(argOperationNameForLogging, result);
            return result;
        }

        if (subMaskOutput.IsInvalid)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, default(Log.TraceTag),
                "Error: " + argOperationNameForLogging + " failed: Callback operation returned invalid mask");

            MaskAnalyticsReporter.Instance.TrackEditFailedByCallbackOperationInvalidMask(argOperationNameForLogging);
            return IC_Result.resMaskHandleError;
        }

        LocalAdjustmentsMaskHandle compositeMask;

        LocalAdjustmentsMaskHandle[] subMasks;
        // Extracting the submasks again here gives a fresh array whose one slot is replaced below.
        // The other submasks keep their order.
        subMasks = masks?.ToArray();

        if (updateComposite && subMasks != null && subMasks.Any())
        {
            // all of the above was to update a single mask; we have to compose the masks into
            // a composite to continue
            ImgCoreDll.IC_MaskCompositionGet(subMaskOutput, out IC_MaskCompositionParameters oldComposition);

            // If the composition is equal, the callback output drops straight into its slot.
            // Otherwise it gets the parent's composition first, so the blend mode of that slot is
            // kept.
            if (parentParams.Equals(oldComposition))
            {
                // normal case for LAs most of the time - if the composition settings are the same, just update the
                // submask list and don't create a new masks
                subMasks[indexToWorkOn] = subMaskOutput;
            }
            else
            {
                // the composition parameters differ, so the composition has to be set on the new submask

                ImgCoreDll.IC_MaskCompositionSet(subMaskOutput, out var compositionResult, ref parentParams);
                subMasks[indexToWorkOn] = compositionResult;
            }

            // Metadata is copied from the handle before the edit to the replacement, so it
            // survives the rebuild.
            LocalAdjustmentsMask.CopyMaskMetadata(handleToWorkOn, subMasks[indexToWorkOn]);
            // The rebuilt composite is new, so the selected index is written onto it again below
            // to keep the same submask selected.
            result = ImgCoreDll.IC_MaskCompositeBuild(subMasks.ToArray(), out compositeMask);

            if (result != IC_Result.resOK)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, default(Log.TraceTag),
                    $"Error: {argOperationNameForLogging} failed: Can't combine masks: {ImgCoreDll.ICS_ResultToString(result)}");

                MaskAnalyticsReporter.Instance.TrackEditFailedByCombineSubMasks(argOperationNameForLogging, result);
                return result;
            }

            if (compositeMask != null)
                LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(compositeMask, "SelectedSubmaskIndex", selectedMaskIndex);
        }
        else
            compositeMask = subMaskOutput;

        argOutputMask = compositeMask;

        return IC_Result.resOK;
    }

    /// <summary>
    /// Throws on any engine error. A successful call returns the engine's new handle with the given
    /// composition applied.
    /// </summary>
    public static LocalAdjustmentsMaskHandle SetCompositionForNewMask(this LocalAdjustmentsMaskHandle argMask,
        IC_MaskCompositionParameters argParameters)
    {
        IcException.ThrowOnError(
            ImgCoreDll.IC_MaskCompositionSet(argMask, out LocalAdjustmentsMaskHandle outMask, ref argParameters),
            nameof(ImgCoreDll.IC_MaskCompositionSet), nameof(SetCompositionForNewMask));
        return outMask;
    }
}
