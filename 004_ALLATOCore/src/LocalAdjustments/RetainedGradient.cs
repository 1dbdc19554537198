/*
 * Stores two points and, on each Draw call, asks the image core to draw a gradient between them
 * into the given mask handle. A failed draw is logged and passed to the callback, but Draw still
 * reports true.
 */
using System;
using System.Drawing;

using ALLATO.Framework;
using GARTARO.ResharperAnnotations;


namespace ALLATO.Core.LocalAdjustments
{
    internal class RetainedGradient: IRetainedMaskDrawingAction
    {
        private PointF m_p1;
        private PointF m_p2;

        /// <summary>
        /// Receives the result code when the gradient draw fails; it is skipped if null.
        /// </summary>
        private readonly Action<ImgCore.IC_Result> m_errorCallbackBeginDrawFailed;

        public RetainedGradient(PointF argP1, PointF argP2, [NotNull] Action<ImgCore.IC_Result> argErrorCallbackBeginDrawFailed)
        {
            m_p1 = argP1;
            m_p2 = argP2;
            m_errorCallbackBeginDrawFailed = argErrorCallbackBeginDrawFailed;
        }

        #region Implementation of IRetainedMaskDrawingAction

        /// <summary>
        /// The image handle and both parameter structs are not used; only the mask handle and the
        /// stored points are.
        /// </summary>
        public bool Draw(ImgCore.LocalAdjustmentsMaskHandle argHandle, ImgCore.ImageCoreImageHandle argImgHandle, ref ImgCore.IC_MaskDrawParameters argMaskDrawParameters, ref ImgCore.IC_ProcessSettings argICProcSettsIrrelevant)
        {
            var ret = ImgCore.ImgCoreDll.IC_MaskDrawGradient(argHandle, m_p1.X, m_p1.Y, m_p2.X, m_p2.Y, IntPtr.Zero);
            if(ret != ImgCore.IC_Result.resOK) 
            { 
                Log.LogLine(Log.TraceLevel.Verbose, Log.TraceTag.General, "Warning: MaskDrawGradient failed: " + ret);

                if(m_errorCallbackBeginDrawFailed != null)
                {
                    m_errorCallbackBeginDrawFailed(ret);
                }
            }

            // Returns true even after a failed draw, so callers learn of failures only through the
            // callback.
            return true;
        }

        /// <summary>
        /// Always reports closed; the points are set only in the constructor.
        /// </summary>
        public bool IsClosed()
        {
            return true;
        }

        #endregion

    }
}
