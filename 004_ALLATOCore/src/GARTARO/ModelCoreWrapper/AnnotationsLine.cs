using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// One drawn annotation stroke: its points in raw image coordinates, its colour and width.
    /// </summary>
    public sealed class AnnotationsLine
    {
        public AnnotationsLine(IEnumerable<Point> argPoints, Color argColor, double argWidth)
        {
            Points = argPoints?.ToArray() ?? new Point[0];
            Color = argColor;
            Width = argWidth;
        }

        public IReadOnlyList<Point> Points { get; }

        public Color Color { get; }

        public double Width { get; }
    }
}
