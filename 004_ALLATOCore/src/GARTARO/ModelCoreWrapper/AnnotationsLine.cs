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
            m_argb = new[] { argColor.A, argColor.R, argColor.G, argColor.B };
            Width = argWidth;
        }

        /// <summary>A stroke from its colour's bytes (alpha, red, green, blue), for code that must run where WPF doesn't.</summary>
        internal AnnotationsLine(IEnumerable<Point> argPoints, byte[] argArgb, double argWidth)
        {
            Points = argPoints?.ToArray() ?? new Point[0];
            m_argb = argArgb;
            Width = argWidth;
        }

        public IReadOnlyList<Point> Points { get; }

        /// <summary>Kept as bytes: a field of the WPF colour type would make the class unloadable where WPF doesn't run.</summary>
        private readonly byte[] m_argb;

        internal IReadOnlyList<byte> Argb => m_argb;

        public Color Color => Color.FromArgb(m_argb[0], m_argb[1], m_argb[2], m_argb[3]);

        public double Width { get; }
    }
}
