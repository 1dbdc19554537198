/*
 * Wraps removing the luma part of a local-adjustments mask as an undoable step. The constructor
 * snapshots a clone of the current handle, Execute removes the luma part, and Revert puts the
 * snapshot back, paired with the mask's generated contents and skin options as they are when
 * Revert runs.
 */
using System;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Mask;

public class LuminosityRemoveOperation: IMaskOperation, IMaskOperationRevertable
{
    private readonly LocalAdjustmentsMask m_inputMask;
    private readonly LocalAdjustmentsMaskHandle m_originalMaskHandleClone;
    
    public LuminosityRemoveOperation(LocalAdjustmentsMask argMask)
    {
        m_inputMask = argMask;
        
        LocalAdjustmentsMaskHandle handle = argMask.GetHandle();
        LocalAdjustmentsMaskHandle handleClone = handle?.CloneWithLogging();
        // A missing handle or failed clone throws here, so every constructed instance holds a
        // snapshot for Revert.
        if (handleClone == null)
        {
            throw new ArgumentException("argMask couldn't be cloned");
        }
        m_originalMaskHandleClone = handleClone; 
    }
    
    public void Execute()
    {
        m_inputMask.RemoveLumaMask();
    }

    public void Revert()
    {
        m_inputMask.SetHandle(m_originalMaskHandleClone, false, m_inputMask.GeneratedMaskContents, m_inputMask.SkinMaskOptions);
    }
}
