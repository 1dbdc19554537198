/*
 * A mask drawing action that draws nothing and instead switches a mask's cover type between normal
 * and quick forms of clone and heal. The factories choose the direction by injecting
 * ChangeToNormal or ChangeToQuick as the mapping function. Draw reads the mask's current cover
 * parameters, passes the type through that function and writes the parameters back through
 * ImgCoreDll.IC_MaskCoverSet on the same handle. A failed write is logged and passed to the
 * optional callback, and Draw returns false.
 */
using System;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
  using ImgCore;

  class SetCoverTypeMaskDrawingAction : IMaskDrawingAction
  {
    /// <summary>
    /// The cover-type mapping applied on every Draw; the factories supply ChangeToNormal or
    /// ChangeToQuick.
    /// </summary>
    [NotNull] private readonly Func<IC_MaskCoverType,IC_MaskCoverType> m_changeCoverType;
    /// <summary>
    /// Optional, so it may be null; it is invoked with the result code only when IC_MaskCoverSet
    /// does not return resOK.
    /// </summary>
    private readonly System.Action<IC_Result> m_errorCallbackBeginDrawFailed;


    public SetCoverTypeMaskDrawingAction([NotNull] Func<IC_MaskCoverType,IC_MaskCoverType> argChangeCoverType, System.Action<IC_Result> argErrorCallbackBeginDrawFailed)
    {
      m_changeCoverType = argChangeCoverType;
      m_errorCallbackBeginDrawFailed = argErrorCallbackBeginDrawFailed;
    }

    public static SetCoverTypeMaskDrawingAction CreateSetCoverTypeNormal(System.Action<IC_Result> argErrorCallbackBeginDrawFailed)
    {
      return new SetCoverTypeMaskDrawingAction(ChangeToNormal, argErrorCallbackBeginDrawFailed);
    }

    public static SetCoverTypeMaskDrawingAction CreateSetCoverTypeQuick(System.Action<IC_Result> argErrorCallbackBeginDrawFailed)
    {
      return new SetCoverTypeMaskDrawingAction(ChangeToQuick, argErrorCallbackBeginDrawFailed);
    }


    /// <summary>
    /// Uses only the input handle: the mask index, the process settings and the blocking-operation
    /// executor are ignored. The result is true only when the cover update succeeded.
    /// </summary>
    public bool Draw([NotNull] LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings, ref IC_ProcessSettings argIcProcSettings, [NotNull] Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, out LocalAdjustmentsMaskHandle argOutputHandle)
    {
      return ChangeCoverType(argInputHandle, out argOutputHandle);
    }

    /// <summary>
    /// The output handle is the input handle, so the new cover type is written in place on the
    /// caller's mask rather than on a copy.
    /// </summary>
    private bool ChangeCoverType(LocalAdjustmentsMaskHandle argInputHandle, out LocalAdjustmentsMaskHandle argOutputHandle)
    {
      //  Get current cover
      var icMaskCoverParameters  = ALLATO.Core.LocalAdjustments.Mask.MaskCoverFunc.GetCoverParameters( argInputHandle);
      // Set the new cover type, note that we may have effectively chosen the current type
      icMaskCoverParameters.type = m_changeCoverType( icMaskCoverParameters.type);
      // Compile destination
      argOutputHandle = argInputHandle;
      // Update mask
      return SetCoverParameters( argOutputHandle,  icMaskCoverParameters);
    }

    private void NotifyIcError(string argOperationName, IC_Result argIcResult)
    {
      Log.LogLineAndDebugFail(Log.TraceLevel.Debug, Log.TraceTag.Default,
        $"Warning: {nameof(SetCoverTypeMaskDrawingAction)} failed when {argOperationName}: {argIcResult}");
      m_errorCallbackBeginDrawFailed?.Invoke(argIcResult);
    }

    /// <summary>
    /// argParams is a copy of the struct and is passed by ref only because the native call's
    /// signature takes it that way.
    /// </summary>
    private bool SetCoverParameters( [NotNull] LocalAdjustmentsMaskHandle argHandle, IC_MaskCoverParameters argParams)
    {
      var icResult = ImgCoreDll.IC_MaskCoverSet( argHandle, ref argParams);
      // The handle is marked dirty before the result is checked, so a failed update still leaves
      // it dirty.
      argHandle.IsDirty = true;
      if (icResult == IC_Result.resOK)
      {
        return true;
      }
      NotifyIcError( "SetCoverParameters", icResult);
      return false;
    }

    /// <summary>
    /// Maps maskCoverCloneQuick to maskCoverClone and maskCoverHealQuick to maskCoverHeal. Any
    /// other type, including maskCoverNone and types that are already normal, is returned
    /// unchanged, so applying this twice has no further effect.
    /// </summary>
    private static IC_MaskCoverType ChangeToNormal(IC_MaskCoverType argCurrentCoverType)
    {
      if (argCurrentCoverType == IC_MaskCoverType.maskCoverCloneQuick)
      {
        return IC_MaskCoverType.maskCoverClone;
      }
      else
      {
        if (argCurrentCoverType == IC_MaskCoverType.maskCoverHealQuick)
        {
          return IC_MaskCoverType.maskCoverHeal;
        }
      }
      return argCurrentCoverType;
    }

    /// <summary>
    /// The reverse of ChangeToNormal: maskCoverClone becomes maskCoverCloneQuick and maskCoverHeal
    /// becomes maskCoverHealQuick, and every other type passes through unchanged.
    /// </summary>
    private static IC_MaskCoverType ChangeToQuick(IC_MaskCoverType argCurrentCoverType)
    {
      if (argCurrentCoverType == IC_MaskCoverType.maskCoverClone)
      {
        return IC_MaskCoverType.maskCoverCloneQuick;
      }
      else
      {
        if (argCurrentCoverType == IC_MaskCoverType.maskCoverHeal)
        {
          return IC_MaskCoverType.maskCoverHealQuick;
        }
      }
      return argCurrentCoverType;
    }




  }


}
