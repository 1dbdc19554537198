/*
 * Moves the source end of one mask arrow to a new raw coordinate through
 * MaskArrowOperations.SetArrowPosition and keeps the arrow's current destination. On a
 * LocalAdjustmentsMaskException it logs, hands back the input handle and returns false; other
 * exceptions reach the caller.
 */
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal sealed class UpdateMaskArrowSourceAction : IMaskDrawingAction
{
    private readonly MaskArrow m_arrow;
    private readonly RawCoordinate m_newSourceCoordinate;
    private readonly MaskArrowSetPositionMode m_updateMode;

    public UpdateMaskArrowSourceAction(MaskArrow argArrow, RawCoordinate argNewSourceCoordinate,
        MaskArrowSetPositionMode argMode)
    {
        m_arrow = argArrow;
        m_newSourceCoordinate = argNewSourceCoordinate;
        m_updateMode = argMode;
    }

    public bool Draw(LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings,
        ref IC_ProcessSettings argIcProcSett, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, [CanBeNull] out LocalAdjustmentsMaskHandle argOutputHandle)
    {
        try
        {
            // Only the arrow's Id and DestinationCoordinate are read here; the new source replaces
            // the old one, while the destination is passed back unchanged.
            argOutputHandle = MaskArrowOperations.SetArrowPosition(argInputHandle, m_arrow.Id, m_newSourceCoordinate,
                m_arrow.DestinationCoordinate, m_updateMode);
        }
        catch (LocalAdjustmentsMaskException e)
        {
            Log.LogLineAndDebugFail(e.Message);
            argOutputHandle = argInputHandle;
            return false;
        }

        return true;
    }

    public override string ToString() => GetType().Name +
                                         $" Arrow: '{m_arrow}'" +
                                         $" NewSourceCoordinate: '{m_newSourceCoordinate}'" +
                                         $" UpdateMode: {m_updateMode}";
}
