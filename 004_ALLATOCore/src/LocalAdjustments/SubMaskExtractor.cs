/*
 * Runs a mask-editing callback on the main (non-luma) part of a composite mask and puts the result
 * back together. PerformOperationOnMainMask checks the input, calls Create to split the mask
 * through SubMaskHandles if asked, passes HandleToWorkOn to the callback, checks the callback's
 * output, and calls CombineResults to rebuild the composite. A failing step logs, reports to
 * MaskAnalyticsReporter and returns its result code. With splitting turned off, the callback's
 * output is returned unchanged.
 */
using ImgCore;
using ALLATO.Framework;

namespace ALLATO.Core.LocalAdjustments;

public class SubMaskExtractor
{
    public SubMaskExtractor(LocalAdjustmentsMaskHandle argMask, SubMaskHandles argSubMasks)
    {
        HandleToWorkOn = argMask;
        m_subMasks = argSubMasks;
    }
    
    /// <summary>
    /// The handle the callback edits: the main sub-mask when splitting was requested, otherwise the
    /// input mask itself.
    /// </summary>
    public readonly LocalAdjustmentsMaskHandle HandleToWorkOn;
    
    /// <summary>
    /// Null when Create was told not to split; CombineResults then returns the callback's result as
    /// is.
    /// </summary>
    private readonly SubMaskHandles m_subMasks;
    
    /// <summary>
    /// The edit to run: it returns a result code and a new handle, and PerformOperationOnMainMask
    /// treats a null or invalid output as failure even on resOK.
    /// </summary>
    public delegate IC_Result MaskOperationCallback(LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput);
    
    public static IC_Result Create(LocalAdjustmentsMaskHandle argMask, bool argOnlyAffectMainMaskInsideCompositeMasks, out SubMaskExtractor argMaskExtractor)
    {
        argMaskExtractor = null;
        
        LocalAdjustmentsMaskHandle maskToProcess = argMask;
        SubMaskHandles subMasks = null;
        // For a non-composite input, ExtractSubMaskHandles still succeeds and sets MainMask to the
        // input, so the callback gets the same handle either way.
        if (argOnlyAffectMainMaskInsideCompositeMasks)
        {
            var extractSubMasksResult = SubMaskHandles.ExtractSubMaskHandles(argMask, out subMasks);
            if (extractSubMasksResult != IC_Result.resOK || subMasks == null)
            {
                return extractSubMasksResult;
            }

            maskToProcess = subMasks.MainMask;
        }

        argMaskExtractor = new SubMaskExtractor(maskToProcess, subMasks);
        return IC_Result.resOK;
    }

    public static IC_Result PerformOperationOnMainMask(LocalAdjustmentsMaskHandle argInputMask, string argOperationNameForLogging, out LocalAdjustmentsMaskHandle argOutputMask, MaskOperationCallback argFunc, bool argOnlyAffectMainMaskInsideCompositeMasks = true)
    {
        argOutputMask = null;
        
        // Checked before splitting, so an invalid handle never reaches ExtractSubMaskHandles or
        // the callback.
        if (argInputMask.IsInvalid)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.General, $"Error: {argOperationNameForLogging} failed: Invalid argInputMask");
            MaskAnalyticsReporter.Instance.TrackEditFailedByInvalidInputMask(argOperationNameForLogging);
            return IC_Result.resInvalidParameter;
        }

        IC_Result result;

        result = Create(argInputMask, argOnlyAffectMainMaskInsideCompositeMasks, out SubMaskExtractor maskExtractor);
        
        if (maskExtractor == null || result != IC_Result.resOK)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.General, $"Error: {argOperationNameForLogging} failed: Couldn't extract sub masks: {ImgCoreDll.ICS_ResultToString(result)}");
            MaskAnalyticsReporter.Instance.TrackEditFailedByExtractSubMasks(argOperationNameForLogging, argOnlyAffectMainMaskInsideCompositeMasks, result);
            return result;
        }
        
        result = argFunc(maskExtractor.HandleToWorkOn, out LocalAdjustmentsMaskHandle outputMaskHandle);
        if (outputMaskHandle == null || result != IC_Result.resOK)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.General, $"Error: {argOperationNameForLogging} failed: Callback operation failed: {ImgCoreDll.ICS_ResultToString(result)}");
            MaskAnalyticsReporter.Instance.TrackEditFailedByCallbackOperationFailed(argOperationNameForLogging, result);
            return result;
        } 
        
        // A non-null handle can still be invalid; this is reported apart from a failed callback.
        if (outputMaskHandle.IsInvalid)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.General, $"Error: {argOperationNameForLogging} failed: Callback operation returned invalid mask");
            MaskAnalyticsReporter.Instance.TrackEditFailedByCallbackOperationInvalidMask(argOperationNameForLogging);
            return IC_Result.resInvalidParameter;
        }
        
        // When sub-masks were extracted, this swaps the callback's output in as MainMask and
        // rebuilds the composite with the original luma part.
        result = maskExtractor.CombineResults(outputMaskHandle, out LocalAdjustmentsMaskHandle combinedMaskHandle);
        if (result != IC_Result.resOK)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.General, $"Error: {argOperationNameForLogging} failed: Can't combine masks: {ImgCoreDll.ICS_ResultToString(result)}");
            MaskAnalyticsReporter.Instance.TrackEditFailedByCombineSubMasks(argOperationNameForLogging, result);
            return result;
        }

        argOutputMask = combinedMaskHandle;
        return IC_Result.resOK;
    }

    public IC_Result CombineResults(LocalAdjustmentsMaskHandle argResultMask, out LocalAdjustmentsMaskHandle argCombinedMaskHandle)
    {
        // No split was made, so the edited handle is already the whole mask.
        if (m_subMasks == null)
        {
            argCombinedMaskHandle = argResultMask;
            return IC_Result.resOK;
        }
        
        // Overwrites MainMask on the stored SubMaskHandles; since the new handle differs by
        // reference from the extracted one, CombineSubMasksToMask reapplies the saved main
        // composition parameters to it.
        m_subMasks.MainMask = argResultMask;
        IC_Result result = m_subMasks.CombineSubMasksToMask(out LocalAdjustmentsMaskHandle combinedMaskHandle);
        if (result != IC_Result.resOK)
        {
            argCombinedMaskHandle = null;
            return result;
        }

        argCombinedMaskHandle = combinedMaskHandle;
        return IC_Result.resOK;
    }
}
