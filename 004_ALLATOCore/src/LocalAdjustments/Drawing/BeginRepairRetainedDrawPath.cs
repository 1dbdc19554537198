/*
 * Starts a native drawing path on the main mask with a fixed brush mode and stored draw
 * parameters, without creating an arrow. Draw wraps IC_MaskBeginPath in a
 * PerformOperationOnMainMask callback that returns the input handle as the output, then sorts the
 * result. Any result that is not OK, and any missing output, is sent to the error callback. Draw
 * returns false unless the result is icresMaskImageInteractiveMode with an output handle present.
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
using ALLATO.ImageCoreWrapper.LocalAdjustments;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
    /// <summary>BeginRepairRetainedDrawPath, which mainly implements the callback which is supplied to 
    /// PerformOperationOnMainMask()
    /// </summary>
    internal sealed class BeginRepairRetainedDrawPath : IMaskDrawingAction
    {
        private readonly ImageCoreImageHandle m_imageHandle;
        private readonly IC_BrushMode m_brushMode;

        /// <summary>
        /// Holds whatever airbrush interval and cover arrow id the caller supplied. It is not
        /// readonly because it is passed to IC_MaskBeginPath by ref, so any change the native call
        /// makes stays for later Draw calls on the same instance.
        /// </summary>
        private IC_MaskDrawParameters m_maskDrawParameters;

        /// <summary>This delegate will be invoked if the operation to begin drawing a path is unsuccessful.</summary>
        private readonly Action<IC_Result> m_errorCallbackBeginDrawFailed;

        internal BeginRepairRetainedDrawPath
        (
            ImageCoreImageHandle argImageHandle,
            IC_BrushMode argBrushMode,
            IC_MaskDrawParameters argMaskDrawParameters,
            Action<IC_Result> argErrorCallbackBeginDrawFailed
        )
        {
            m_imageHandle = argImageHandle;
            m_brushMode = argBrushMode;

            m_maskDrawParameters = argMaskDrawParameters;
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
            // Copied because a lambda cannot capture the ref parameter; the copy is not written
            // back to argIcProcSett.
            IC_ProcessSettings icSettings = argIcProcSett;
            IC_Result result = argHandle.PerformOperationOnMainMask("BeginRetainedDrawPath", out argOutputHandle,
                (LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput) =>
                {
                    // No new mask handle is produced here; the input handle is handed back as the
                    // output.
                    argOutput = argInput;
                    return ImgCoreDll.IC_MaskBeginPath(argInput, m_brushMode, m_imageHandle, ref m_maskDrawParameters, ref icSettings, argMaskIndexInProcSettings);
                });

            // Handle possible errors and states

            if (result != IC_Result.resOK || argOutputHandle == null)
            {
                m_errorCallbackBeginDrawFailed?.Invoke(result);

                // A null output handle fails Draw even when the result is resOK;
                // icresMaskImageInteractiveMode is the only result that is not OK yet tolerated.
                if (IsUnexpectedError(result) || argOutputHandle == null)
                {
                    Log.LogLineAndDebugFail($"{nameof(ImgCoreDll.IC_MaskBeginPath)} failed. Error: {result} BrushMode: {m_brushMode}");
                    MaskAnalyticsReporter.Instance.TrackBrushingFailedByBeginPath(result, m_brushMode, false);
                    // Clears the out handle so callers see null whenever Draw returns false.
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
                   $" Mode: {m_brushMode}";
        }

        private bool IsUnexpectedError(IC_Result argResult)
            => argResult != IC_Result.resOK && argResult != IC_Result.icresMaskImageInteractiveMode;
    }
}
