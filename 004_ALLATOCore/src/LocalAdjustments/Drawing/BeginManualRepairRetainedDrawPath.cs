/*
 * Starts a native drawing path on the main mask after first creating a new arrow from a source
 * point to a target point, then runs the path under that arrow. Draw does both steps inside one
 * PerformOperationOnMainMask callback. It writes the new arrow id into the stored draw parameters
 * before calling IC_MaskBeginPath, and hands the arrow to a caller callback. Results from the
 * begin call that are not OK go to an error callback. Draw returns false only for an unexpected
 * result or a missing output handle.
 */
#pragma warning disable 1591    // Disable missing xml comments for public API's
#pragma warning disable 1587    // Disable missing XML comment for internal API
#pragma warning disable 1573    // Disable missing xml comments for function params

using System;
using System.Diagnostics.CodeAnalysis;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
    /// <summary>BeginManualRepairRetainedDrawPath, which mainly implements the callback which is supplied to 
    /// PerformOperationOnMainMask()
    /// </summary>
    internal sealed class BeginManualRepairRetainedDrawPath : IMaskDrawingAction
    {
        private readonly ImageCoreImageHandle m_imageHandle;
        private readonly IC_BrushMode m_brushMode;

        private readonly MaskArrowType m_arrowType;

        /// <summary>
        /// Not readonly because Draw sets its coverArrowID and passes it to IC_MaskBeginPath by
        /// ref; until Draw runs, ToString shows whatever arrow id was passed in.
        /// </summary>
        private IC_MaskDrawParameters m_maskDrawParameters;
        private readonly RawCoordinate m_sourcePoint;
        private readonly RawCoordinate m_targetPoint;

        /// <summary>
        /// Receives the arrow read back from the output mask once the path has begun; it is not
        /// invoked when that lookup fails.
        /// </summary>
        private readonly Action<MaskArrow> m_callbackArrowCreated;

        /// <summary>This delegate will be invoked if the operation to begin drawing a path is unsuccessful.</summary>
        private readonly Action<IC_Result> m_errorCallbackBeginDrawFailed;

        internal BeginManualRepairRetainedDrawPath
        (
            ImageCoreImageHandle argImageHandle,
            IC_BrushMode argBrushMode,
            MaskArrowType argArrowType,
            IC_MaskDrawParameters argMaskDrawParameters,
            RawCoordinate argSourcePoint,
            RawCoordinate argTargetPoint,
            Action<MaskArrow> argCallbackArrowCreated,
            Action<IC_Result> argErrorCallbackBeginDrawFailed
        )
        {
            m_imageHandle = argImageHandle;
            m_brushMode = argBrushMode;
            m_arrowType = argArrowType;

            m_maskDrawParameters = argMaskDrawParameters;
            m_sourcePoint = argSourcePoint;
            m_targetPoint = argTargetPoint;
            m_callbackArrowCreated = argCallbackArrowCreated;
            m_errorCallbackBeginDrawFailed = argErrorCallbackBeginDrawFailed;
        }

        public bool Draw
        (
            LocalAdjustmentsMaskHandle argHandle,
            int argMaskIndexInProcSettings,
            ref IC_ProcessSettings argIcProcSett,
            Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation,
            [MaybeNullWhen(false)] out LocalAdjustmentsMaskHandle argOutputHandle
        )
        {
            // A lambda cannot capture a ref parameter, so the settings are copied into a local the
            // callback can pass by ref; changes the native call makes to this copy are not written
            // back to argIcProcSett.
            IC_ProcessSettings icSettings = argIcProcSett;
            IC_Result result = argHandle.PerformOperationOnMainMask("BeginRetainedDrawPath", out argOutputHandle,
                (LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput) =>
                {
                    // The arrow is created on the input mask and argOutput becomes the handle
                    // CreateArrow returns, so the path begins on the mask that holds the new
                    // arrow.
                    argOutput = MaskArrowOperations.CreateArrow(
                        argInput,
                        m_sourcePoint,
                        m_targetPoint,
                        m_arrowType,
                        out MaskArrowId arrowId);

                    // Links the path to the arrow just created; the value stays in the field, so
                    // later ToString calls report it.
                    m_maskDrawParameters.coverArrowID = arrowId.Id;
                    IC_Result internalResult = ImgCoreDll.IC_MaskBeginPath(argOutput, m_brushMode, m_imageHandle, ref m_maskDrawParameters, ref icSettings, argMaskIndexInProcSettings);

                    // This lookup and the arrow callback run before the begin result is checked,
                    // so the callback can fire even when IC_MaskBeginPath did not return resOK.
                    if (argOutput.TryGetArrow(arrowId, out MaskArrow arrow))
                    {
                        m_callbackArrowCreated?.Invoke(arrow);
                    }
                    else
                    {
                        Log.LogLineAndDebugFail($"Failed to get the new arrow as part of beginning a new manual path. ArrowId: {arrowId}");
                    }

                    return internalResult;
                });

            // Handle possible errors and states

            if (result != IC_Result.resOK || argOutputHandle == null)
            {
                // Called for every result that is not OK, including icresMaskImageInteractiveMode,
                // which is then tolerated.
                m_errorCallbackBeginDrawFailed?.Invoke(result);

                // Example: icresMaskImageInteractiveMode with a non-null output handle fires the
                // error callback but falls through, and Draw returns true.
                if (IsUnexpectedError(result) || argOutputHandle == null)
                {
                    Log.LogLineAndDebugFail($"{nameof(ImgCoreDll.IC_MaskBeginPath)} failed. Error: {result} BrushMode: {m_brushMode}");
                    MaskAnalyticsReporter.Instance.TrackBrushingFailedByBeginPath(result, m_brushMode, false);
                    argOutputHandle = null;
                    return false;
                }
                
                // else, errors which are allowed to ignore. Allow Draw() to return true
            }

            // else, no error, allow Draw() to return true

            return true;
        }

        public override string ToString()
        {
            return $"{GetType().Name}" +
                   $" Mode: {m_brushMode}" +
                   $" ArrowId: {m_maskDrawParameters.coverArrowID}" +
                   $" ArrowType: {m_arrowType}" +
                   $" Source: '{m_sourcePoint}'" +
                   $" Target: '{m_targetPoint}'";
        }

        /// <summary>
        /// icresMaskImageInteractiveMode is the one result other than resOK that counts as
        /// expected.
        /// </summary>
        private bool IsUnexpectedError(IC_Result argResult)
            => argResult != IC_Result.resOK && argResult != IC_Result.icresMaskImageInteractiveMode;
    }
}
