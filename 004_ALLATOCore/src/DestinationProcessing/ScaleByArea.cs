/*
 * Selects the area that scaling measures: the active crop, the full crop or the canvas.
 */
namespace ALLATO.Core.DestinationProcessing;

public enum ScaleByArea
{
    ActiveCrop,
    FullCrop,
    Canvas
}
