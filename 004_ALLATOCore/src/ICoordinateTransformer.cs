/*
 * Three transformer contracts convert points between canvas and raw space in both directions. They
 * use typed coordinates, WPF points or Windows Forms PointF values, and their params arrays accept
 * one point or many.
 */
using ALLATO.ImageCoreWrapper.CoordinateSystem;

namespace ALLATO.Core;

using System.Drawing;

public interface ICoordinateTransformer
{
    RawCoordinate[] CanvasToRaw(params CanvasCoordinate[] argCanvas);

    CanvasCoordinate[] RawToCanvas(params RawCoordinate[] argRaw);
}

public interface ICoordinateTransformerWpf
{
    System.Windows.Point[] Canvas2Raw(params System.Windows.Point[] argCanvas);

    System.Windows.Point[] Raw2Canvas(params System.Windows.Point[] argRaw);
}

public interface ICoordinateTransformerWinforms
{
    PointF[] Canvas2Raw(params PointF[] argCanvas);

    PointF[] Raw2Canvas(params PointF[] argRaw);
}
