/*
 * Converts rectangles, points and sizes between WPF and System.Drawing types, and wraps a composed
 * WPF matrix with its inverse so points and rectangles can be mapped forward and back. A
 * Transformation is built from matrices, from other transformations, or by one of two factories.
 * One factory turns relative crop coordinates into pixel offsets from a center; the other places
 * such offsets on screen with a zoom. When a factory rejects its input, it logs the error and
 * returns a transformation made from one default matrix, which is the identity.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using DP = System.Drawing;
namespace ALLATO.Common
{
    public static class TransformationHelpers
    {
        /// <summary>
        /// Each field is rounded separately with Math.Round's default round-to-even rule, so
        /// Rect(0.5, 1.5, 2.5, 3.5) becomes (0, 2, 2, 4).
        /// </summary>
        public static DP.Rectangle ToRectangle(this Rect argRect)
        {
            return new DP.Rectangle(
                (int)Math.Round(argRect.X),
                (int)Math.Round(argRect.Y),
                (int)Math.Round(argRect.Width),
                (int)Math.Round(argRect.Height)
            );
        }
        public static DP.RectangleF ToRectangleF(this Rect argRect)
        {
            return new DP.RectangleF(
                (float)argRect.X,
                (float)argRect.Y,
                (float)argRect.Width,
                (float)argRect.Height
            );
        }
        /// <summary>
        /// Negative sizes are clamped to 0 because the WPF Rect constructor throws on a negative
        /// width or height.
        /// </summary>
        public static Rect ToWPFRect(this DP.Rectangle argR)
        {
            return new Rect(
                argR.X,
                argR.Y,
                Math.Max(0, argR.Width),
                Math.Max(0, argR.Height)
            );
        }
        public static Rect ToWPFRect(this DP.RectangleF argR)
        {
            return new Rect(
                argR.X,
                argR.Y,
                Math.Max(0, argR.Width),
                Math.Max(0, argR.Height)
            );
        }
        
        /// <summary>
        /// Narrowing to float can lose precision for large or finely fractional coordinates.
        /// </summary>
        public static DP.PointF ToPointF(this Point argP)
        {
            return new DP.PointF((float) argP.X, (float) argP.Y);
        }
        public static Point ToWPFPoint(this DP.PointF argP)
        {
            return new Point(argP.X, argP.Y);
        }
        
        public static Point ToWPFPoint(this DP.Point argP)
        {
            return new Point(argP.X, argP.Y);
        }
        
        public static Size ToWPFSize(this System.Drawing.Size s)
        {
            return new Size (s.Width, s.Height);
        }

        public static Size ToWPFSize(this System.Drawing.SizeF s)
        {
            return new Size(s.Width, s.Height);
        }

        
        public static DP.SizeF ToSizeF(this Size argS)
        {
            return new DP.SizeF((float)argS.Width, (float)argS.Height);
        }
    }
    
    public class Transformation : IDisposable
    {
        /// <summary>
        /// Matrices are appended in argument order, so the first one is applied to a point first.
        /// The inverse starts as a copy of the composed matrix and is inverted only when HasInverse
        /// is true.
        /// </summary>
        public Transformation(params Matrix[] argMxs)
        {
            if (argMxs != null)
            {
                foreach (var mx in argMxs)
                {
                    m_mx.Append(mx);
                }
            }
            // Matrix is a struct, so this assignment copies it, and inverting the copy leaves m_mx
            // unchanged.
            m_mxInverse = m_mx;
            if (!m_mxInverse.HasInverse) return;
            m_mxInverse.Invert();
        }

        public Transformation(params Transformation[] argTs)
        {
            if (argTs != null)
            {
                foreach (var t in argTs)
                {
                    // Null entries are skipped.
                    if (t != null) m_mx.Append(t.Matrix);
                }
            }
            m_mxInverse = m_mx;
            if (!m_mxInverse.HasInverse) return;
            m_mxInverse.Invert();
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored matrix.
        /// </summary>
        public Matrix Matrix
        {
            get { return m_mx; }
        }
        public Matrix Inverse
        {
            get { return m_mxInverse; }
        }


        /// <summary>
        /// Empty, so wrapping a Transformation in a using block releases nothing.
        /// </summary>
        public void Dispose()
        {
        }

        [NotNull]
        public static Transformation RelativeToCrop(System.Drawing.Size argImageSize, Point argRelCenter)
        {
            return RelativeToCrop(argImageSize.Width, argImageSize.Height, argRelCenter);
        }

        [NotNull]
        private static Transformation RelativeToCrop(int argWidth, int argHeight, Point argRelCenter)
        {
            if (argWidth < 0 || argHeight < 0)
            {
                var s = $"Transformation: argHeight ({argHeight}), argWidth ({argWidth})";
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Misc, s);
                return new Transformation(new Matrix[1]);
            }
            Size imageSize = new Size(argWidth, argHeight);
            if (imageSize.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Misc, "Transformation: imageSize cannot be empty");
                return new Transformation(new Matrix[1]);
            }

            // The prepends make the translation act first and the scale second: a point p maps to
            // ((p.X - cx) * width, (p.Y - cy) * height). For a 200x100 image centred at (0.5,
            // 0.5), the point (0.75, 0.5) maps to (50, 0).
            Matrix mx = new Matrix();
            mx.ScalePrepend(imageSize.Width, imageSize.Height);
            mx.TranslatePrepend(-argRelCenter.X, -argRelCenter.Y);

            return new Transformation(mx);
        }


        [NotNull]
        public static Transformation CropToScreen(System.Drawing.Rectangle argDisplayRect, double argZoom)
        {
            return CropToScreen(new Rect(argDisplayRect.X, argDisplayRect.Y, argDisplayRect.Width, argDisplayRect.Height), argZoom);
        }

        [NotNull]
        public static Transformation CropToScreen(Rect argDisplayRect, double argZoom)
        {
            if (argDisplayRect.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Misc, "Transformation: displayRect cannot be empty");
                return new Transformation(new Matrix[1]);
            }
            // A zero or negative zoom is logged and yields the identity transformation.
            if (argZoom <= 0)
            {
                string s = "Transformation: zoom must be positive: " + argZoom;
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Misc, s);
                return new Transformation(new Matrix[1]);
            }
            // Here the scale acts first and the move to the display rectangle's center second, so
            // p maps to p * zoom + center. With display rectangle (0, 0, 800, 600) and zoom 2, the
            // point (50, -20) maps to (500, 260). The halves are computed in floating point, so an
            // odd width of 801 gives a center at 400.5.
            Matrix mx = new Matrix();
            mx.TranslatePrepend(argDisplayRect.X + argDisplayRect.Width/2, argDisplayRect.Y + argDisplayRect.Height/2);
            mx.ScalePrepend(argZoom, argZoom);         
            return new Transformation(mx);
        }

        public Point Transform(Point argPt)
        {
            return m_mx.Transform(argPt);
        }
        public Point Untransform(Point argPt)
        {
            return m_mxInverse.Transform(argPt);
        }

        /// <summary>
        /// The PointF overloads pass through WPF's double-precision Point and narrow back to float.
        /// </summary>
        public DP.PointF Transform(DP.PointF argPt)
        {
            return m_mx.Transform(argPt.ToWPFPoint()).ToDrawingPointF();
        }
        public DP.PointF Untransform(DP.PointF argPt)
        {
            return m_mxInverse.Transform(argPt.ToWPFPoint()).ToDrawingPointF();
        }
        
        
        /// <summary>
        /// Rect.Transform returns the axis-aligned bounds of the transformed corners, so a rotation
        /// yields a larger box.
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
            // Matrix.Transform on an array works in place, so the clone leaves the caller's array
            // unchanged.
            argPts = (Point[]) argPts.Clone();
            m_mx.Transform(argPts);
            return argPts;
        }

        [NotNull]
        public Point[] Untransform([NotNull] Point[] argPts)
        {
            argPts = (Point[])argPts.Clone();
            m_mxInverse.Transform(argPts);
            return argPts;
        }

        [NotNull]
        public DP.PointF[] Transform([NotNull] DP.PointF[] argPts)
        {
            var ptsf = argPts.Select(p => p.ToWPFPoint()).ToArray();
            m_mx.Transform(ptsf);
            return ptsf.Select(p => p.ToDrawingPointF()).ToArray();
        }

        [NotNull]
        public DP.PointF[] Untransform([NotNull] DP.PointF[] argPts)
        {
            var ptsf = argPts.Select(p => p.ToWPFPoint()).ToArray();
            m_mxInverse.Transform(ptsf);
            return ptsf.Select(p => p.ToDrawingPointF()).ToArray();
        }


        
        [NotNull]
        public Point[] Untransform([NotNull] System.Collections.Generic.IEnumerable<Point> argPts)
        {
            // ToArray already makes a new array, so the caller's sequence is not changed.
            var a = argPts.ToArray();
            m_mxInverse.Transform(a);
            return a;
        }

        [NotNull]
        public DP.PointF[] Untransform ([NotNull] System.Collections.Generic.IEnumerable<DP.PointF> argPts) {
            var ptsf = argPts.Select(p => p.ToWPFPoint()).ToArray();
            m_mxInverse.Transform(ptsf);
            return ptsf.Select(p => p.ToDrawingPointF()).ToArray();
        }
        
        

        [NotNull] private readonly Matrix m_mx;
        [NotNull] private readonly Matrix m_mxInverse;

    }
}
