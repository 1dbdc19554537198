/*
 * Wraps a WPF Matrix with its inverse so points, vectors and rectangles map both ways between
 * coordinate spaces. The constructors compose matrices in argument order and compute the inverse
 * once. Static factories build a map from relative coordinates into crop space and one from crop
 * space onto a screen rectangle. These can be chained by passing both to the Transformation
 * constructor. Overloads take WPF and GDI+ types, converting GDI+ points through
 * DrawingTypeConversions.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using GDIP = System.Drawing;
using WPF = System.Windows;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Drawing
{
    public class Transformation
    {
        [NotNull] private readonly Matrix m_mx;
        [NotNull] private readonly Matrix m_mxInverse;

        /// <summary>
        /// Append multiplies on the right and WPF transforms row vectors, so the first matrix is
        /// applied first; with none, the default Matrix, the identity, is kept.
        /// </summary>
        public Transformation([CanBeNull, ItemCanBeNull] params Matrix[] argMxs)
        {
            if (argMxs != null)
                foreach (var mx in argMxs)
                    m_mx.Append(mx);

            // Matrix is a struct, so this copies the composed value and Invert changes only the
            // copy; for a singular composite, Inverse stays equal to Matrix.
            m_mxInverse = m_mx;

            if (m_mxInverse.HasInverse)
                m_mxInverse.Invert();
        }

        /// <summary>
        /// Same composition over each non-null transformation's Matrix, e.g. new
        /// Transformation(relToCrop, cropToScreen) maps relative points straight to screen.
        /// </summary>
        public Transformation([CanBeNull, ItemCanBeNull] params Transformation[] argTs)
        {
            if (argTs != null)
                foreach (var t in argTs)
                    if (t != null)
                        m_mx.Append(t.Matrix);

            m_mxInverse = m_mx;

            if (m_mxInverse.HasInverse)
                m_mxInverse.Invert();
        }

        public Matrix Matrix => m_mx;
        public Matrix Inverse => m_mxInverse;

        [NotNull]
        public static Transformation RelativeToCrop(GDIP.SizeF argImageSize, Point argRelCenter)
        {
            return RelativeToCrop(argImageSize.Width, argImageSize.Height, argRelCenter);
        }

        [NotNull]
        private static Transformation RelativeToCrop(float argWidth, float argHeight, Point argRelCenter)
        {
            // Checked before new Size, which throws on negative values; such input logs and yields
            // an identity transformation.
            if (argWidth < 0 || argHeight < 0)
            {
                var msg = $"Transformation: argHeight ({argHeight}), argWidth ({argWidth})";
                Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, msg);
                return new Transformation(new Matrix());
            }

            var displayRectSize = new Size(argWidth, argHeight);

            if (displayRectSize.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, "Transformation: imageSize cannot be empty");
                return new Transformation(new Matrix());
            }

            // The prepends give translate-then-scale: (x, y) becomes ((x - cx) * width, (y - cy) *
            // height); with size 200 by 100 and center (0.5, 0.5), (1, 1) maps to (100, 50).
            Matrix mxBackToCropSpace = new Matrix();
            mxBackToCropSpace.ScalePrepend(displayRectSize.Width, displayRectSize.Height);
            mxBackToCropSpace.TranslatePrepend(-argRelCenter.X, -argRelCenter.Y);

            return new Transformation(mxBackToCropSpace);
        }

        [NotNull]
        public static Transformation CropToScreen(GDIP.Rectangle argDisplayRect, double argZoom)
        {
            return CropToScreen(new Rect(argDisplayRect.X, argDisplayRect.Y, argDisplayRect.Width, argDisplayRect.Height), argZoom);
        }

        [NotNull]
        public static Transformation CropToScreen(Rect argDisplayRect, double argZoom)
        {
            if (argDisplayRect.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, "Transformation: displayRect cannot be empty");
                return new Transformation(new Matrix());
            }

            if (argZoom <= 0)
            {
                var msg = "Transformation: zoom must be positive: " + argZoom;
                Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, msg);
                return new Transformation(new Matrix());
            }

            // Scale comes first, then the shift to the rectangle center: rect (10, 20, 100, 50)
            // with zoom 2 maps (5, -5) to (5*2 + 10 + 50, -5*2 + 20 + 25) = (70, 35).
            Matrix mx = new Matrix();
            mx.TranslatePrepend(argDisplayRect.X + (argDisplayRect.Width / 2.0), argDisplayRect.Y + (argDisplayRect.Height / 2.0));
            mx.ScalePrepend(argZoom, argZoom);
            return new Transformation(mx);
        }

        /// <summary>
        /// Matrix.Transform on a Vector ignores the offset, so only scale, rotation and skew apply.
        /// </summary>
        public Vector Transform(Vector argVector)
        {
            return m_mx.Transform(argVector);
        }

        public Vector Untransform(Vector argVector)
        {
            return m_mxInverse.Transform(argVector);
        }

        public Point Transform(Point argPt)
        {
            return m_mx.Transform(argPt);
        }

        public Point Untransform(Point argPt)
        {
            return m_mxInverse.Transform(argPt);
        }

        public GDIP.PointF Transform(GDIP.PointF argPt)
        {
            return DrawingTypeConversions.ToDrawingPointF(m_mx.Transform(DrawingTypeConversions.ToWPFPoint(argPt)));
        }

        public GDIP.PointF Untransform(GDIP.PointF argPt)
        {
            return DrawingTypeConversions.ToDrawingPointF(m_mxInverse.Transform(DrawingTypeConversions.ToWPFPoint(argPt)));
        }

        /// <summary>
        /// Rect.Transform returns the axis-aligned bounds of the transformed corners, so under
        /// rotation the result can be larger than the mapped shape.
        /// </summary>
        public Rect TransformRect(Rect argRect)
        {
            return Rect.Transform(argRect, m_mx);
        }

        public Rect UntransformRect(Rect argRect)
        {
            return Rect.Transform(argRect, m_mxInverse);
        }

        [NotNull]
        public Point[] Transform([NotNull] Point[] argPts)
        {
            // Matrix.Transform(Point[]) works in place, so the array is cloned to leave the
            // caller's points untouched.
            argPts = (Point[])argPts.Clone();
            m_mx.Transform(argPts);
            return argPts;
        }

        [NotNull]
        public Point[] Untransform([NotNull] params Point[] argPts)
        {
            argPts = (Point[])argPts.Clone();
            m_mxInverse.Transform(argPts);
            return argPts;
        }

        [NotNull]
        public GDIP.PointF[] Transform([NotNull] GDIP.PointF[] argPts)
        {
            // Points are copied into a new WPF array, transformed in place and converted back, so
            // the input array is not changed.
            Point[] pts = argPts.Select(p => DrawingTypeConversions.ToWPFPoint(p)).ToArray();
            m_mx.Transform(pts);
            return pts.Select(p => DrawingTypeConversions.ToDrawingPointF(p)).ToArray();
        }

        [NotNull]
        public GDIP.PointF[] Untransform([NotNull] GDIP.PointF[] argPts)
        {
            Point[] pts = argPts.Select(p => DrawingTypeConversions.ToWPFPoint(p)).ToArray();
            m_mxInverse.Transform(pts);
            return pts.Select(p => DrawingTypeConversions.ToDrawingPointF(p)).ToArray();
        }

        [NotNull]
        public Point[] Untransform([NotNull] IEnumerable<Point> argPts)
        {
            // ToArray yields a new array, so the in-place transform never touches the source
            // sequence.
            Point[] pts = argPts.ToArray();
            m_mxInverse.Transform(pts);
            return pts;
        }

        [NotNull]
        public GDIP.PointF[] Untransform([NotNull] IEnumerable<GDIP.PointF> argPts)
        {
            Point[] pts = argPts.Select(p => DrawingTypeConversions.ToWPFPoint(p)).ToArray();
            m_mxInverse.Transform(pts);
            return pts.Select(p => DrawingTypeConversions.ToDrawingPointF(p)).ToArray();
        }
    }
}
