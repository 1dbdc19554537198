/*
 * Maps wrapper-level brush, clone and repair enums to ImgCore brush modes, layer modes and mask
 * arrow types. Every method throws on a value it does not handle instead of falling back to a
 * default.
 */
using System;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;

namespace ALLATO.Core.LocalAdjustments.Wrapper;

public static class LocalAdjustmentsTypesTranslator
{
    /// <summary>
    /// The auto-masking flag only matters for Add and Erase. For example, Erase with auto-masking
    /// gives brushAutoErase, and without it brushErase. The other modes ignore the flag.
    /// </summary>
    internal static IC_BrushMode ConvertToImageCoreBrushMode(CoreBrushMode argCoreMode, bool argIsAutoMasking)
    {
        switch (argCoreMode)
        {
            case CoreBrushMode.Add:
                return argIsAutoMasking ?
                    IC_BrushMode.brushAutoDraw :
                    IC_BrushMode.brushDraw;
            case CoreBrushMode.Erase:
                return argIsAutoMasking ?
                    IC_BrushMode.brushAutoErase :
                    IC_BrushMode.brushErase;
            case CoreBrushMode.PaintMask:
                return IC_BrushMode.IC_BRUSH_PAINT_MASK;
            case CoreBrushMode.Smooth:
                return IC_BrushMode.IC_BRUSH_SMOOTH;
            case CoreBrushMode.Enhance:
                return IC_BrushMode.IC_BRUSH_ENHANCE;
            case CoreBrushMode.Sharpen:
                return IC_BrushMode.IC_BRUSH_SHARPEN;

            default:
                // A CoreBrushMode missing from this switch throws, so it must be added here before
                // it can be used.
                throw new InvalidOperationException($"{nameof(ConvertToImageCoreBrushMode)}: unable to convert to {nameof(IC_BrushMode)}. {nameof(CoreBrushMode)}: '{argCoreMode}' IsAutoMasking: '{argIsAutoMasking}'");
        }
    }

    public static CoreLayerMode ConvertCloneMethodToLayerMode(CoreCloneMethod argMethod)
    {
        // The adjustment check runs first, so a method that passes both checks maps to Adjustment,
        // and one that passes neither throws.
        if (argMethod.IsAdjustmentLayerMask())
            return CoreLayerMode.Adjustment;
        if (argMethod.IsRepairLayerMask())
            return CoreLayerMode.Repair;

        throw new InvalidOperationException("ConvertICLayerModeToLayerMode: unable to convert "
                                            + nameof(CoreCloneMethod) + ": " + argMethod.ToString());
    }

    internal static IC_BrushMode ConvertRepairToImageCoreBrushMode(ManualRepairMode argManualRepairMode)
    {
        // Only Heal and Clone are handled; any other repair mode throws ArgumentException.
        switch (argManualRepairMode)
        {
            case ManualRepairMode.Heal:
                return IC_BrushMode.IC_BRUSHMODE_HEALING;
            case ManualRepairMode.Clone:
                return IC_BrushMode.IC_BRUSHMODE_CLONING;

            default:
                throw new ArgumentException($"Invalid manual repair mode when {nameof(ConvertRepairToImageCoreBrushMode)}. Mode: {argManualRepairMode}");
        }
    }

    public static MaskArrowType ConvertRepairToArrowType(ManualRepairMode argManualRepairMode)
    {
        // Heal draws a Dab arrow and Clone an Add arrow; other modes throw, as in
        // ConvertRepairToImageCoreBrushMode.
        switch (argManualRepairMode)
        {
            case ManualRepairMode.Heal:
                return MaskArrowType.Dab;
            case ManualRepairMode.Clone:
                return MaskArrowType.Add;

            default:
                throw new ArgumentException($"Invalid manual repair mode when {nameof(ConvertRepairToArrowType)}. Mode: {argManualRepairMode}");
        }
    }
}
