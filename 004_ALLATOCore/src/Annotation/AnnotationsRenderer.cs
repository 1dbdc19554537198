/*
 * Draws ink strokes into a DrawingVisual whose transform shifts them by a crop offset and then
 * scales them to the output size.
 */
using System.Windows.Ink;
using System.Windows.Media;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;

namespace ALLATO.Core.Annotation;

/// <summary>
/// Renderer for MC annotations.
/// </summary>
public class AnnotationsRenderer
{
    private static DrawingVisual DrawTransformedStrokes(StrokeCollection strokes, PointF argCropOffset, float argOutputScale)
    {
        DrawingVisual visual = new();

        TransformGroup transformGroup = new();

        // Children apply in order, so the offset is removed before scaling: offset (100,50) and
        // scale 2 map (150,70) to (50,20), then to (100,40).
        transformGroup.Children.Add(new TranslateTransform(-argCropOffset.X, -argCropOffset.Y));
        transformGroup.Children.Add(new ScaleTransform(argOutputScale, argOutputScale));

        visual.Transform = transformGroup;

        using DrawingContext dc = visual.RenderOpen();
        foreach (Stroke stroke in strokes)
        {
            stroke.Draw(dc);
        }

        return visual;
    }
}
