namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// While dragging, the source follows the path end point; the final move sets it for good.
/// </summary>
public enum MaskArrowSetPositionMode
{
    SetArrowToPathEndpoint,
    SetArrowWithSetPosition
}
