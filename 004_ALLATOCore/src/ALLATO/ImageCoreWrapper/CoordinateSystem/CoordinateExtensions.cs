using System.Drawing;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.CoordinateSystem;

/// <summary>
/// Tags plain points with the space they live in.
/// </summary>
public static class CoordinateExtensions
{
    public static RawCoordinate ToRawCoordinate(this PointF argPoint) => new RawCoordinate(argPoint.X, argPoint.Y);

    public static CanvasCoordinate ToCanvasCoordinate(this PointF argPoint) => new CanvasCoordinate(argPoint.X, argPoint.Y);

    public static RawCoordinate ToRawCoordinate(this IC_POINTF argPoint) => new RawCoordinate(argPoint.x, argPoint.y);
}
