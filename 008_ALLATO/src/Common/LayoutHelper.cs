/*
 * Computes placement rectangles and corner points for both System.Drawing and WPF (System.Windows)
 * coordinates. Fitting and aligning compose: CenterKeepAspect first scales the size with
 * ScaleKeepAspect, then Center places it through Align with MiddleCenter. GetRectangleWithinCrop
 * takes points, such as those from the corner-point helpers, boxes them with GetBoundingRectangle,
 * and then intersects the box with the crop. The class keeps no state, and the struct arguments
 * are copies, so changing them inside a method never changes the caller's value.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using Rect = System.Windows.Rect;

namespace ALLATO.Common
{
    public static class LayoutHelper
    {
        public static Rectangle Center(Size inner, Rectangle outer)
        {
            return Align(inner, outer, ContentAlignment.MiddleCenter);
        }

        /// <summary>
        /// Example: inner 400x200 in outer (0,0,100,100) scales by min(0.25, 0.5) = 0.25 to 100x50,
        /// then centers to (0,25,100,50).
        /// </summary>
        public static Rectangle CenterKeepAspect(Size inner, Rectangle outer)
        {
            return Center(ScaleKeepAspect(inner, outer.Size), outer);
        }

        /// <summary>
        /// Size.IsEmpty is true only when both width and height are zero. In that case a warning is
        /// logged and the other size is returned unchanged, so no scale is computed.
        /// </summary>
        public static Size ScaleKeepAspect(Size inner, Size outer)
        {
            if (inner.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.None, "ScaleKeepAspect - inner Cannot be empty");
                return outer;
            }
            if (outer.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.None, "ScaleKeepAspect - outer Cannot be empty");
                return inner;
            }

            // The float casts keep integer division from truncating, and Min picks the tighter
            // axis. Example: inner 300x150 in outer 200x200 gives min(0.667, 1.333), so the result
            // is 200x100.
            var scale = Math.Min((float)outer.Width / inner.Width, (float)outer.Height / inner.Height);

            // Math.Round rounds to nearest with ties to even, so a half-pixel result can round
            // down.
            return new Size((int)Math.Round(inner.Width * scale), (int)Math.Round(inner.Height * scale));
        }

        /// <summary>
        /// Same fit as the Size overload, but without rounding, so the result can be fractional.
        /// </summary>
        public static SizeF ScaleKeepAspect(SizeF inner, SizeF outer)
        {
            if (inner.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.None, "ScaleKeepAspectF - inner Cannot be empty");
                return outer;
            }
            if (outer.IsEmpty)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.None, "ScaleKeepAspectF - outer Cannot be empty");
                return inner;
            }

            var scale = Math.Min(outer.Width / inner.Width, outer.Height / inner.Height);

            return new SizeF(inner.Width * scale, inner.Height * scale);
        }

        /// <summary>
        /// Gives the same result as Dock with DockStyle.Bottom: a strip of inner's height along
        /// outer's bottom edge that spans outer's full width.
        /// </summary>
        public static Rectangle DockBottom(Size inner, Rectangle outer)
        {
            return new Rectangle(outer.X, outer.Bottom - inner.Height, outer.Width, inner.Height);
        }

        /// <summary>
        /// Docking to an edge uses only one dimension of inner and takes the other from outer.
        /// Example for Right: outer (10,10,100,50) with an inner width of 20 gives (90,10,20,50).
        /// Fill ignores inner. None places inner at (0,0), not at outer's location.
        /// </summary>
        public static Rectangle Dock(Size inner, Rectangle outer, DockStyle dock)
        {
            switch (dock)
            {
            case DockStyle.Left:
                return new Rectangle(outer.X, outer.Y, inner.Width, outer.Height);

            case DockStyle.Top:
                return new Rectangle(outer.X, outer.Y, outer.Width, inner.Height);

            case DockStyle.Right:
                return new Rectangle(outer.Right - inner.Width, outer.Y, inner.Width, outer.Height);

            case DockStyle.Bottom:
                return new Rectangle(outer.X, outer.Bottom - inner.Height, outer.Width, inner.Height);

            case DockStyle.Fill:
                return outer;

            case DockStyle.None:
                return new Rectangle(Point.Empty, inner);

            default:
                throw new ArgumentOutOfRangeException("dock");
            }
        }

        /// <summary>
        /// Centering offsets use integer division, which truncates toward zero. With an odd
        /// leftover, the extra pixel goes to the right or bottom: outer width 101 with inner 50
        /// gives offset 25. When inner is larger than outer the offset is negative and inner
        /// overhangs both sides: 100 - 121 = -21, and -21 / 2 = -10.
        /// </summary>
        public static Rectangle Align(Size inner, Rectangle outer, ContentAlignment alignment)
        {
            switch (alignment)
            {
            case ContentAlignment.TopLeft:
                return new Rectangle(outer.Location, inner);

            case ContentAlignment.TopCenter:
                return new Rectangle(outer.Left + (outer.Width - inner.Width) / 2, outer.Top, inner.Width, inner.Height);

            case ContentAlignment.TopRight:
                return new Rectangle(outer.Right - inner.Width, outer.Top, inner.Width, inner.Height);

            case ContentAlignment.MiddleLeft:
                return new Rectangle(outer.Left, outer.Top + (outer.Height - inner.Height) / 2, inner.Width, inner.Height);

            case ContentAlignment.MiddleCenter:
                return new Rectangle(outer.Left + (outer.Width - inner.Width) / 2, outer.Top + (outer.Height - inner.Height) / 2, inner.Width, inner.Height);

            case ContentAlignment.MiddleRight:
                return new Rectangle(outer.Right - inner.Width, outer.Top + (outer.Height - inner.Height) / 2, inner.Width, inner.Height);

            case ContentAlignment.BottomLeft:
                return new Rectangle(outer.Left, outer.Bottom - inner.Height, inner.Width, inner.Height);

            case ContentAlignment.BottomCenter:
                return new Rectangle(outer.Left + (outer.Width - inner.Width) / 2, outer.Bottom - inner.Height, inner.Width, inner.Height);

            case ContentAlignment.BottomRight:
                return new Rectangle(outer.Right - inner.Width, outer.Bottom - inner.Height, inner.Width, inner.Height);

            default:
                throw new ArgumentOutOfRangeException("alignment");
            }
        }

        /// <summary>
        /// Corners come out top-left, top-right, bottom-right, bottom-left when Y grows downward,
        /// the same order as GetCornerPoints. Example: center (50,50), width 20, height 10 gives
        /// (40,45), (60,45), (60,55), (40,55).
        /// </summary>
        public static System.Windows.Point[] GetCropRectangleCornerPoints(System.Windows.Point argCropCenter, double argCropRectangleWidth, double argCropRectangleHeight)
        {
            var halfWidth = argCropRectangleWidth / 2d;
            var halfHeight = argCropRectangleHeight / 2d;

            var points = new System.Windows.Point[4];
            points[0].X = argCropCenter.X - halfWidth;
            points[0].Y = argCropCenter.Y - halfHeight;
            points[1].X = argCropCenter.X + halfWidth;
            points[1].Y = argCropCenter.Y - halfHeight;
            points[2].X = argCropCenter.X + halfWidth;
            points[2].Y = argCropCenter.Y + halfHeight;
            points[3].X = argCropCenter.X - halfWidth;
            points[3].Y = argCropCenter.Y + halfHeight;
            return points;
        }

        /// <summary>
        /// Returns four corners in the same order as GetCropRectangleCornerPoints, so either result
        /// can be fed to GetBoundingRectangle.
        /// </summary>
        [NotNull]
        public static System.Windows.Point[] GetCornerPoints(Rect rc)
        {
            return new[]
            {
                new System.Windows.Point(rc.Left, rc.Top),
                new System.Windows.Point(rc.Right, rc.Top),
                new System.Windows.Point(rc.Right, rc.Bottom),
                new System.Windows.Point(rc.Left, rc.Bottom),
            };
        }

        [NotNull]
        public static PointF[] GetCornerPoints(RectangleF rc)
        {
            return new[]
            {
                new PointF(rc.Left, rc.Top),
                new PointF(rc.Right, rc.Top),
                new PointF(rc.Right, rc.Bottom),
                new PointF(rc.Left, rc.Bottom),
            };
        }

        /// <summary>
        /// The corners are built as integer Points and implicitly converted to PointF.
        /// </summary>
        [NotNull]
        public static PointF[] GetCornerPoints(Rectangle rc)
        {
            return new PointF[]
            {
                new Point(rc.Left, rc.Top),
                new Point(rc.Right, rc.Top),
                new Point(rc.Right, rc.Bottom),
                new Point(rc.Left, rc.Bottom),
            };
        }

        public static Rect GetRectangleWithinCrop(System.Windows.Point[] pts, Rect argCrop)
        {
            // With no points the bounding box is Rect.Empty, and the method returns at once. A
            // single point gives a zero-size rectangle, which is not Rect.Empty, so it goes on to
            // the intersection.
            var rect = GetBoundingRectangle(pts);

            if (rect == Rect.Empty)
            {
                return Rect.Empty;
            }

            // The result is the intersection of the bounding box and the crop. If they do not
            // overlap, the result is Rect.Empty.
            return Rect.Intersect(rect, argCrop);
        }

        /// <summary>
        /// Because of params, callers can pass points one by one. A null or empty array yields
        /// Rect.Empty.
        /// </summary>
        public static Rect GetBoundingRectangle(params System.Windows.Point[] pts)
        {
            if (pts == null || pts.Length < 1)
            {
                return Rect.Empty;
            }

            var minX = pts[0].X;
            var minY = pts[0].Y;
            var maxX = pts[0].X;
            var maxY = pts[0].Y;

            for (var j = 1; j < pts.Length; j++)
            {
                minX = Math.Min(minX, pts[j].X);
                minY = Math.Min(minY, pts[j].Y);
                maxX = Math.Max(maxX, pts[j].X);
                maxY = Math.Max(maxY, pts[j].Y);
            }

            // Width and height are the spans between the extremes. Example: (3,8) and (1,2) give
            // Rect(1,2,2,6).
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Same scan as the WPF overload, but it builds the result from the four edges with
        /// FromLTRB.
        /// </summary>
        public static RectangleF GetBoundingRectangle(params PointF[] pts)
        {
            if (pts == null || pts.Length < 1)
            {
                return RectangleF.Empty;
            }

            var minX = pts[0].X;
            var minY = pts[0].Y;
            var maxX = pts[0].X;
            var maxY = pts[0].Y;

            for (var j = 1; j < pts.Length; j++)
            {
                minX = Math.Min(minX, pts[j].X);
                minY = Math.Min(minY, pts[j].Y);
                maxX = Math.Max(maxX, pts[j].X);
                maxY = Math.Max(maxY, pts[j].Y);
            }

            return RectangleF.FromLTRB(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Unlike the other two overloads, this one reads pts[0] without a guard, so it expects at
        /// least one point.
        /// </summary>
        public static Rectangle GetBoundingRectangle(params Point[] pts)
        {
            var minX = pts[0].X;
            var minY = pts[0].Y;
            var maxX = pts[0].X;
            var maxY = pts[0].Y;

            for (var j = 1; j < pts.Length; j++)
            {
                minX = Math.Min(minX, pts[j].X);
                minY = Math.Min(minY, pts[j].Y);
                maxX = Math.Max(maxX, pts[j].X);
                maxY = Math.Max(maxY, pts[j].Y);
            }

            return Rectangle.FromLTRB(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Grows the width by x and the height by y, or shrinks them when the values are negative.
        /// </summary>
        public static Size Inflate(Size size, int x, int y)
        {
            size.Width += x;
            size.Height += y;
            return size;
        }

        public static RectangleF Deflate(RectangleF rect, SizeF size)
        {
            return Deflate(rect, size.Width, size.Height);
        }

        /// <summary>
        /// RectangleF.Inflate with negated amounts shrinks each side by x and y, so the width
        /// shrinks by 2x in total. Example: (0,0,10,10) with x = 8 gives X = 8 and width = -6. The
        /// clamp then moves X by -3 to 5 and sets the width to 0, a zero-width line at the original
        /// center.
        /// </summary>
        public static RectangleF Deflate(RectangleF rect, float x, float y)
        {
            var result = RectangleF.Inflate(rect, -x, -y);

            if (result.Width < 0)
            {
                result.X += result.Width / 2;
                result.Width = 0;
            }
            if (result.Height < 0)
            {
                result.Y += result.Height / 2;
                result.Height = 0;
            }

            return result;
        }

        /// <summary>
        /// Padding.Horizontal is Left + Right, and Vertical is Top + Bottom. There is no clamp, so
        /// a large padding leaves a negative width or height.
        /// </summary>
        public static Rectangle Deflate(Rectangle rect, Padding padding)
        {
            rect.X += padding.Left;
            rect.Y += padding.Top;
            rect.Width -= padding.Horizontal;
            rect.Height -= padding.Vertical;

            return rect;
        }

        /// <summary>
        /// Rounds each edge inward, giving the largest integer rectangle inside the float one.
        /// Example: edges (0.5, 0.5, 10.7, 10.2) give (1, 1, 10, 10).
        /// </summary>
        public static Rectangle Contract(RectangleF rectangle)
        {
            return Rectangle.FromLTRB((int)Math.Ceiling(rectangle.Left)
                , (int)Math.Ceiling(rectangle.Top)
                , (int)Math.Floor(rectangle.Right)
                , (int)Math.Floor(rectangle.Bottom));
        }

        /// <summary>
        /// Rounds each edge outward, giving the smallest integer rectangle that covers the float
        /// one. The same example gives (0, 0, 11, 11).
        /// </summary>
        public static Rectangle Widen(RectangleF rectangle)
        {
            return Rectangle.FromLTRB((int)Math.Floor(rectangle.Left)
                , (int)Math.Floor(rectangle.Top)
                , (int)Math.Ceiling(rectangle.Right)
                , (int)Math.Ceiling(rectangle.Bottom));
        }

        /// <summary>
        /// Counts a rectangle as empty when its width or height is not positive. Rectangle.IsEmpty,
        /// by contrast, requires X, Y, Width and Height to all be zero.
        /// </summary>
        public static bool IsEmpty(Rectangle rectangle)
        {
            return rectangle.Width <= 0 || !(rectangle.Height > 0);
        }

        /// <summary>
        /// Moves inner without resizing it so that it lies within outer, treating each axis on its
        /// own. An axis where inner is larger is centered over outer instead. Example: outer
        /// (0,0,100,100) and inner (90,-5,20,20) give (80,0,20,20). An inner width of 120 gives X =
        /// 0 - 20 / 2 = -10.
        /// </summary>
        public static Rectangle Contain(Rectangle inner, Rectangle outer)
        {
            if (outer.Contains(inner))
            {
                return inner;
            }

            if (inner.Width > outer.Width)
            {
                inner.X = outer.X - (inner.Width - outer.Width) / 2;
            }
            else if (inner.X < outer.X)
            {
                inner.X = outer.X;
            }
            else if (inner.Right > outer.Right)
            {
                inner.X -= inner.Right - outer.Right;
            }

            if (inner.Height > outer.Height)
            {
                inner.Y = outer.Y - (inner.Height - outer.Height) / 2;
            }
            else if (inner.Y < outer.Y)
            {
                inner.Y = outer.Y;
            }
            else if (inner.Bottom > outer.Bottom)
            {
                inner.Y -= inner.Bottom - outer.Bottom;
            }

            return inner;
        }
    }
}
