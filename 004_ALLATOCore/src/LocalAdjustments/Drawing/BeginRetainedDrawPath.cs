/*
 * Starts a native drawing path on the main mask for a given brush mode, with airbrushing on or
 * off. Draw runs IC_MaskBeginPath inside a PerformOperationOnMainMask callback that hands back the
 * input handle, and it builds fresh draw parameters on each call. It sorts the result the same way
 * as the repair variants. Results that are not OK go to the error callback, and only
 * icresMaskImageInteractiveMode with an output handle present is tolerated.
 */
#pragma warning disable 1591    // Disable missing xml comments for public API's
#pragma warning disable 1587    // Disable missing XML comment for internal API
#pragma warning disable 1573    // Disable missing xml comments for function params

#region Usings

using System;
using System.Diagnostics.CodeAnalysis;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.LocalAdjustments;

#endregion

namespace ALLATO.Core.LocalAdjustments.Drawing
{
    /// <summary>BeginRetainedDrawPath, which mainly implements the callback which is supplied to 
    /// PerformOperationOnMainMask()
    /// </summary>
    internal sealed class BeginRetainedDrawPath : IMaskDrawingAction
    {
        #region Field and Properties

        /// <summary>
        /// Airbrush interval passed to the engine when airbrushing is on; the repair factory uses
        /// the same value, and 0 is passed when airbrushing is off.
        /// </summary>
        public const int AIR_BRUSH_INTERVAL = 100;

        private readonly IC_BrushMode m_brushMode;
        private readonly bool m_airBrushEnabled;

        private readonly ImageCoreImageHandle m_imageHandle;

        /// <summary>This delegate will be invoked if the operation to begin drawing a path is unsuccessful.</summary>
        private readonly Action<IC_Result> m_errorCallbackBeginDrawFailed;

        #endregion

        #region Constructor

        internal BeginRetainedDrawPath
        (
            ImageCoreImageHandle argImageHandle,
            IC_BrushMode argBrushMode,
            bool argAirBrushEnabled,
            Action<IC_Result> argErrorCallbackBeginDrawFailed
        )
        {
            m_imageHandle = argImageHandle;
            m_brushMode = argBrushMode;
            m_airBrushEnabled = argAirBrushEnabled;

            m_errorCallbackBeginDrawFailed = argErrorCallbackBeginDrawFailed;
        }

        #endregion

        public bool Draw
        (
            LocalAdjustmentsMaskHandle argHandle,
            int argMaskIndexInProcSettings,
            ref IC_ProcessSettings argIcProcSett,
            Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation,
            [MaybeNullWhen(false)] out LocalAdjustmentsMaskHandle argOutputHandle
        )
        {
            // A lambda cannot capture the ref parameter, so the settings are copied; native
            // changes to the copy do not reach argIcProcSett.
            IC_ProcessSettings icSettings = argIcProcSett;
            IC_Result result = argHandle.PerformOperationOnMainMask
            (
                nameof(BeginRetainedDrawPath),
                out argOutputHandle,
                (LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput) =>
                {
                    // Built inside the callback, so each Draw starts from parameters that carry
                    // only the interval and no cover arrow, and nothing the native call writes
                    // into them outlives the call.
                    IC_MaskDrawParameters icMaskDrawParameters = new IC_MaskDrawParameters()
                    {
                        airbrushInterval = m_airBrushEnabled ? AIR_BRUSH_INTERVAL : 0
                    };

                    // No new mask handle is produced; PerformOperationOnMainMask receives the
                    // input handle back.
                    argOutput = argInput;
                    return ImgCoreDll.IC_MaskBeginPath(argInput, m_brushMode, m_imageHandle, ref icMaskDrawParameters, ref icSettings, argMaskIndexInProcSettings);
                });

            // Handle possible errors and states

            if (result != IC_Result.resOK || argOutputHandle == null)
            {
                m_errorCallbackBeginDrawFailed?.Invoke(result);

                // Example: icresMaskImageInteractiveMode with an output handle fires the error
                // callback yet Draw returns true; resOK with a null handle returns false.
                if (IsUnexpectedError(result) || argOutputHandle == null)
                {
                    Log.LogLineAndDebugFail($"{nameof(ImgCoreDll.IC_MaskBeginPath)} failed. Error: {result} BrushMode: {m_brushMode} AirBrushEnabled: {m_airBrushEnabled}");
                    // Unlike the repair variants, which always report false here, this passes the
                    // real airbrush flag to the analytics call.
                    MaskAnalyticsReporter.Instance.TrackBrushingFailedByBeginPath(result, m_brushMode, m_airBrushEnabled);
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
                   $" AirBrushEnabled: {m_airBrushEnabled}";
        }

        /// <summary>
        /// resOK and icresMaskImageInteractiveMode are the only results treated as expected.
        /// </summary>
        private bool IsUnexpectedError(IC_Result argResult)
            => argResult != IC_Result.resOK && argResult != IC_Result.icresMaskImageInteractiveMode;
    }
}
