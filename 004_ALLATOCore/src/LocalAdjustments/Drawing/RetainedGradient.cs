/*
 * Records the two endpoints of a gradient and later replays it onto a mask through the native
 * IC_MaskDrawGradient call, as one retained drawing action. The points and the optional error
 * callback are fixed at construction. Draw checks the handle first, and on a native failure logs
 * the result code and hands it to the callback.
 */
using System;
using System.Drawing;
using ImgCore;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
    internal class RetainedGradient: IRetainedMaskDrawingAction
    {
        private PointF m_p1;
        private PointF m_p2;

        [CanBeNull]
        private readonly Action<IC_Result> m_errorCallbackBeginDrawFailed;

        public RetainedGradient(
            PointF argP1,
            PointF argP2,
            Action<IC_Result> argErrorCallbackBeginDrawFailed)
        {
            m_p1 = argP1;
            m_p2 = argP2;
            m_errorCallbackBeginDrawFailed = argErrorCallbackBeginDrawFailed;
        }

        public bool Draw(LocalAdjustmentsMaskHandle argHandle, ref IC_ProcessSettings argICProcSett)
        {
            if (argHandle == null || argHandle.IsInvalid)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Critical, Log.TraceTag.Default, $"Error when {nameof(RetainedGradient)}. Mask handle is NULL or invalid");
                return false;
            }

            // Each point is passed as X then Y, with IntPtr.Zero as the final argument.
            var icResult = ImgCoreDll.IC_MaskDrawGradient(argHandle, m_p1.X, m_p1.Y, m_p2.X, m_p2.Y, IntPtr.Zero);
            if (icResult == IC_Result.resOK)
            {
                return true;
            }
            Log.LogLine(Log.TraceLevel.Critical, Log.TraceTag.Default, "Warning: MaskDrawGradient failed: " + icResult);
            // The callback is optional, so the null-conditional call skips it when none was given.
            m_errorCallbackBeginDrawFailed?.Invoke(icResult);
            return true;
        }       

        public bool IsClosed()
        {
            return true;
        }
    }
}
