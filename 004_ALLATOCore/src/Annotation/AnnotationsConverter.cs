using System;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using GARTARO.ResharperAnnotations;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Annotation;

/// <summary>
/// Converter for MC annotations.
/// </summary>
public class AnnotationsConverter
{
    /// <summary>
    /// Convert annotations into StrokeCollection
    /// </summary>
    /// <param name="argVariant">The current MC variant.</param>
    /// <param name="argRaw2Canvas">Transforms points from raw space into canvas space.</param>
    /// <returns>The StrokeCollection</returns>
    [ItemNotNull]
    [NotNull]
    public static StrokeCollection ConvertAnnotationLinesToStrokeCollection(
        [NotNull] ICoreVariant argVariant,
        [NotNull] Func<Point[], Point[]> argRaw2Canvas)
        => argVariant.Annotations is null
            ? new StrokeCollection()
            : ConvertAnnotationLinesToStrokeCollection(argVariant.Annotations, argRaw2Canvas);

    /// <summary>
    /// Convert annotations into StrokeCollection
    /// </summary>
    /// <param name="argAnnotations">The annotations.</param>
    /// <param name="argRaw2Canvas">Transforms points from raw space into canvas space.</param>
    /// <returns>The StrokeCollection</returns>
    [ItemNotNull]
    [NotNull]
    public static StrokeCollection ConvertAnnotationLinesToStrokeCollection(
        [NotNull] Annotations argAnnotations,
        [NotNull] Func<Point[], Point[]> argRaw2Canvas)
    {
        // An empty collection is returned, never null, so callers can always iterate the result.
        StrokeCollection strokes = [];

        if (argAnnotations.Lines is not { } annotationLines)
            return strokes;

        // Lines that are null or have a width of zero or less are dropped, because the
        // null-conditional comparison is false for them.
        foreach (AnnotationsLine line
            in annotationLines.Where(line => line?.Width > 0))
        {
            Point[] points = line.Points.ToArray();

            // Points are mapped from raw space to canvas space before the stroke is built, so the
            // stroke holds canvas coordinates.
            StylusPointCollection canvasPoints = new(argRaw2Canvas(points));

            // Width and height are equal, so the pen tip is as tall as it is wide.
            DrawingAttributes drawingAttributes = new()
            {
                Color = line.Color,
                Width = line.Width,
                Height = line.Width,
            };

            strokes.Add(new Stroke(canvasPoints, drawingAttributes));
        }

        return strokes;
    }
}
