namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// What an arrow update does with the painted mask and the arrow positions.
/// </summary>
public enum MaskArrowUpdateMode
{
    Off,
    Default,
    Calculate,
    PositionFromImage,
    AlwaysDisplayMask,
    ClearMaskThenRefresh,
    EraseRepair,
    EraseRepairClearMaskThenRefresh,
    DragSource
}
