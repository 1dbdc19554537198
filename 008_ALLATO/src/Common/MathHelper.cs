namespace ALLATO.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using ALLATO.Framework;

    public static class MathHelper
    {
        public struct LineF
        {
            public PointF P1;
            public PointF P2;

            public LineF(float x1, float y1, float x2, float y2)
            {
                P1 = new PointF(x1, y1);
                P2 = new PointF(x2, y2);
            }

            public LineF(PointF p1, PointF p2)
            {
                P1 = p1;
                P2 = p2;
            }
        }

        /// <summary>
        /// Linear interpolation.
        /// </summary>
        /// <param name="from">Argument.</param>
        /// <param name="to">Argument.</param>
        /// <param name="frac">Argument.</param>
        /// <returns>Interpolated value.</returns>
        public static float LinearInterpolate(float from, float to, float frac)
        {
            // frac 0 gives from and frac 1 gives to. Values outside [0, 1] extrapolate. For
            // example, from 10, to 20, frac 0.25 gives 12.5.
            return from + ((to - from) * frac);
        }

        /// <summary>
        /// Linear interpolation.
        /// </summary>
        /// <param name="from">Argument.</param>
        /// <param name="to">Argument.</param>
        /// <param name="frac">Argument.</param>
        /// <returns>Interpolated value.</returns>
        public static double LinearInterpolate(double from, double to, double frac)
        {
            return from + ((to - from) * frac);
        }

        /// <summary>
        /// Linear interpolation.
        /// </summary>
        /// <param name="from">Argument.</param>
        /// <param name="to">Argument.</param>
        /// <param name="frac">Argument.</param>
        /// <returns>Interpolated value.</returns>
        public static decimal LinearInterpolate(decimal from, decimal to, decimal frac)
        {
            return from + ((to - from) * frac);
        }

        /// <summary>
        /// Linear interpolation of a PointF.
        /// </summary>
        /// <param name="from">The PointF at value-0</param>
        /// <param name="to">The PointF at value-1</param>
        /// <param name="frac">The value</param>
        /// <returns>The interpolated PointF</returns>
        public static PointF LinearInterpolate(PointF from, PointF to, float frac)
        {
            // X and Y are interpolated with the same fraction, so the result lies on the segment
            // when frac is in [0, 1].
            return new PointF(LinearInterpolate(from.X, to.X, frac), LinearInterpolate(from.Y, to.Y, frac));
        }

        /// <summary>
        /// Checks whether denominator has a value that is zero.  If it does so a divide by zero error will be avoided by returning non zero safe value.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="denominator">The denominator.</param>
        /// <returns>Denominate non zero value.</returns>
        private static T PreventDivideByZero<T>(T denominator) where T : struct
        {
            // Logs and substitutes only when the value equals zero. Non-zero values are returned
            // unchanged.
            if (denominator.Equals(default(T)))
            {
                const string MessageAvoidDivideByZero = "Error: divide by zero has been avoided";
                Log.LogLine(Log.TraceLevel.Information, Log.TraceTag.Info, MessageAvoidDivideByZero);
                // For integral T, 0.00001 converts to 0, so the second check falls back to 1.
                denominator = (T)Convert.ChangeType(0.00001, typeof(T));
                if (denominator.Equals(default(T)))
                {
                    denominator = (T)Convert.ChangeType(1, typeof(T));
                }
            }

            return denominator;
        }

        /// <summary>
        /// Linear inverse interpolation.
        /// </summary>
        /// <param name="start">Start of range.</param>
        /// <param name="end">End of range.</param>
        /// <param name="value">Value to interpolate.</param>
        /// <returns>Interpolated value.</returns>
        public static float InverseLinearInterpolate(int start, int end, int value)
        {
            // Equal ends return start itself, not a fraction, so the division below never sees
            // zero from this path.
            if (end == start)
            {
                return start;
            }

            // The cast makes the division floating point. For example, start 0, end 4, value 1
            // gives 0.25, not 0.
            return (float)(value - start) / PreventDivideByZero(end - start);
        }

        /// <summary>
        /// Linear inverse interpolation.
        /// </summary>
        /// <param name="start">Start of range.</param>
        /// <param name="end">End of range.</param>
        /// <param name="value">Value to interpolate.</param>
        /// <returns>Interpolated value.</returns>
        public static float InverseLinearInterpolate(float start, float end, float value)
        {
            if (end == start)
            {
                return start;
            }

            return (value - start) / PreventDivideByZero(end - start);
        }

        /// <summary>
        /// Linear inverse interpolation.
        /// </summary>
        /// <param name="start">Start of range.</param>
        /// <param name="end">End of range.</param>
        /// <param name="value">Value to interpolate.</param>
        /// <returns>Interpolated value.</returns>
        public static double InverseLinearInterpolate(double start, double end, double value)
        {
            if (end == start)
            {
                return start;
            }

            return (value - start) / PreventDivideByZero(end - start);
        }

        /// <summary>
        /// Linear inverse interpolation.
        /// </summary>
        /// <param name="start">Start of range.</param>
        /// <param name="end">End of range.</param>
        /// <param name="value">Value to interpolate.</param>
        /// <returns>Interpolated value.</returns>
        public static decimal InverseLinearInterpolate(decimal start, decimal end, decimal value)
        {
            if (end == start)
            {
                return start;
            }

            return (value - start) / PreventDivideByZero(end - start);
        }

        /// <summary>
        /// Clamps the given <paramref name="value"/> to the range [<paramref name="min"/>, <paramref name="max"/>].
        /// Optionally calls action <paramref name="argCalledWhenClamping"/> in case clamping is needed.
        /// If <paramref name="value"/> needs to be clamped, <paramref name="argCalledWhenClamping"/> is called with <paramref name="value"/> and the return value will either be <paramref name="min"/> or <paramref name="max"/>.
        /// Otherwise, <paramref name="value"/> is returned without calling any further actions.
        /// </summary>
        /// <typeparam name="T">The type to clamp.</typeparam>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The minimum to clamp to.</param>
        /// <param name="max">The maximum to clamp to.</param>
        /// <param name="argCalledWhenClamping"><para>An optional action to call in case clamping is needed.</para></param>
        /// <returns>The clamped value.</returns>
        public static T Clamp<T>(T value, T min, T max, Action<T> argCalledWhenClamping = null) where T : IComparable
        {
            // CompareTo is the only comparison used. The callback receives the original value
            // before it is replaced by min or max.
            if (value.CompareTo(min) < 0)
            {
                if (argCalledWhenClamping != null)
                {
                    argCalledWhenClamping(value);
                }

                return min;
            }
            // This check assumes min is not greater than max. When both bounds are crossed, the
            // min check above wins.
            if (value.CompareTo(max) > 0)
            {
                if (argCalledWhenClamping != null)
                {
                    argCalledWhenClamping(value);
                }

                return max;
            }
            return value;
        }

        /// <summary>
        /// Clamps a <see cref="Point"/> to a <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="point"><see cref="Point"/> to clamp.</param>
        /// <param name="bounds"><see cref="Rectangle"/> to clamp to.</param>
        /// <returns>Clamped point.</returns>
        public static Point Clamp(Point point, Rectangle bounds)
        {
            // Rectangle.Right and Bottom lie one past the last pixel, so the clamped point can
            // equal them.
            return new Point(Clamp(point.X, bounds.Left, bounds.Right), Clamp(point.Y, bounds.Top, bounds.Bottom));
        }

        /// <summary>
        /// Clamps a <see cref="PointF"/> to a <see cref="RectangleF"/>.
        /// </summary>
        /// <param name="point"><see cref="PointF"/> to clamp.</param>
        /// <param name="bounds"><see cref="RectangleF"/> to clamp to.</param>
        /// <returns>Clamped point.</returns>
        public static PointF Clamp(PointF point, RectangleF bounds)
        {
            return new PointF(Clamp(point.X, bounds.Left, bounds.Right), Clamp(point.Y, bounds.Top, bounds.Bottom));
        }

        /// <summary>
        /// Determines whether the two values are almost equal. That is the difference
        /// is less than a specified epsilon value.
        /// </summary>
        /// <param name="a">Value to test.</param>
        /// <param name="b">Value to test.</param>
        /// <param name="epsilon">Difference to test against.</param>
        /// <returns><c>True</c> when a and b are almost equal.</returns>
        public static bool AlmostEquals(double a, double b, double epsilon)
        {
            // Inclusive test: a difference exactly equal to epsilon counts as equal.
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// Determines whether the two values are almost equal. That is the difference
        /// is less than a specified epsilon value.
        /// </summary>
        /// <param name="a">Value to test.</param>
        /// <param name="b">Value to test.</param>
        /// <param name="epsilon">Difference to test against.</param>
        /// <returns><c>True</c> when a and b are almost equal.</returns>
        public static bool AlmostEquals(float a, float b, float epsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// Determines whether the two values are almost equal, within 0.00001.
        /// </summary>
        public static bool AlmostEquals(float a, float b)
        {
            return AlmostEquals(a, b, 0.00001f);
        }

        /// <summary>
        /// Determines whether the two values are almost equal. That is the difference
        /// is less than a specified epsilon value.
        /// </summary>
        /// <param name="a">Value to test.</param>
        /// <param name="b">Value to test.</param>
        /// <param name="epsilon">Difference to test against.</param>
        /// <returns><c>True</c> when a and b are almost equal.</returns>
        public static bool AlmostEquals(PointF a, PointF b, float epsilon)
        {
            return AlmostEquals(a.X, b.X, epsilon) && AlmostEquals(a.Y, b.Y, epsilon);
        }

        /// <summary>
        /// Determines the distance squared between two points.
        /// </summary>
        /// <param name="x1">The X coordinate of the first point.</param>
        /// <param name="y1">The Y coordinate of the first point.</param>
        /// <param name="x2">The X coordinate of the second point.</param>
        /// <param name="y2">The Y coordinate of the second point.</param>
        /// <returns>The distance squared between the two points.</returns>
        public static float DistanceSquared(float x1, float y1, float x2, float y2)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;

            return (dx * dx) + (dy * dy);
        }

        /// <summary>
        /// Determines the distance squared between two points.
        /// </summary>
        /// <param name="x1">The X coordinate of the first point.</param>
        /// <param name="y1">The Y coordinate of the first point.</param>
        /// <param name="x2">The X coordinate of the second point.</param>
        /// <param name="y2">The Y coordinate of the second point.</param>
        /// <returns>The distance squared between the two points.</returns>
        public static double DistanceSquared(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;

            return (dx * dx) + (dy * dy);
        }

        /// <summary>
        /// Determines the distance squared between two points.
        /// </summary>
        /// <param name="pt1">First point.</param>
        /// <param name="pt2">Second point.</param>
        /// <returns>The distance squared between the two points.</returns>
        public static float DistanceSquared(Point pt1, Point pt2)
        {
            return DistanceSquared(pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        /// <summary>
        /// Determines the distance betweeen two points.
        /// </summary>
        /// <param name="x1">The X coordinate of the first point.</param>
        /// <param name="y1">The Y coordinate of the first point.</param>
        /// <param name="x2">The X coordinate of the second point.</param>
        /// <param name="y2">The Y coordinate of the second point.</param>
        /// <returns>The distance between the two points.</returns>
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            // The double overload is used, so the square root loses no float precision.
            return Math.Sqrt(DistanceSquared(x1, y1, x2, y2));
        }

        /// <summary>
        /// Determines the distance betweeen two points.
        /// </summary>
        /// <param name="x1">The X coordinate of the first point.</param>
        /// <param name="y1">The Y coordinate of the first point.</param>
        /// <param name="x2">The X coordinate of the second point.</param>
        /// <param name="y2">The Y coordinate of the second point.</param>
        /// <returns>The distance between the two points.</returns>
        public static float Distance(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Sqrt(DistanceSquared(x1, y1, x2, y2));
        }

        /// <summary>
        /// Determines the distance betweeen two points.
        /// </summary>
        /// <param name="pt1">First point.</param>
        /// <param name="pt2">Second point.</param>
        /// <returns>The distance between the two points.</returns>
        public static float Distance(Point pt1, Point pt2)
        {
            return (float)Math.Sqrt(DistanceSquared(pt1, pt2));
        }

        /// <summary>
        /// Wraps a value around a range.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <returns>Wrapped value.</returns>
        public static float WrapAround(float value, float min, float max)
        {
            // The C# remainder takes the sign of value - min. For example, min 0, max 360, value
            // 370 gives 10, but value -10 stays -10. Only values at or above min land in [min,
            // max). A zero width gives NaN.
            float cw = max - min;
            value = ((value - min) % cw) + min;
            return value;
        }

        /// <summary>
        /// Wraps a value around a range, as the float overload does.
        /// </summary>
        public static double WrapAround(double value, double min, double max)
        {
            double cw = max - min;
            return ((value - min) % cw) + min;
        }

        /// <summary>
        /// Determines the distance between two points.
        /// </summary>
        public static double Distance(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            return Distance(pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        /// <summary>
        /// The area the two rectangles share divided by the area they cover together; 0 when they
        /// cover nothing.
        /// </summary>
        public static double IntersectionOverUnion(RectangleF a, RectangleF b)
        {
            RectangleF intersection = RectangleF.Intersect(a, b);
            double shared = intersection.Width * intersection.Height;
            double union = (a.Width * a.Height) + (b.Width * b.Height) - shared;
            return union > 0 ? shared / union : 0;
        }

        /// <summary>
        /// Calculate the determinant of the 2x2 matrix with rows (a,b) and (c,d).
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <param name="c">c</param>
        /// <param name="d">d</param>
        /// <returns>det</returns>
        public static float det(float a, float b, float c, float d)
        {
            return a * d - b * c;
        }

        /// <summary>
        /// Return the intersection of line l1 and l2.
        /// Ref: http://en.wikipedia.org/wiki/Line-line_intersection
        /// </summary>
        /// <param name="l1">line l1</param>
        /// <param name="l2">line l2</param>
        /// <param name="intersection">POut : intersection</param>
        /// <returns>whether the returned value can be used or not</returns>
        public static bool LineLineIntersection(LineF l1, LineF l2, out PointF intersection)
        {
            // The out value is set before the early return, as C# requires. It is Empty when the
            // result is false.
            intersection = PointF.Empty;
            // The lines are infinite, not segments. For example, (0,0)-(2,2) and (0,2)-(2,0) give
            // det1 0, det2 -4 and denom -8, so the intersection is (1, 1).
            float det1 = det(l1.P1.X, l1.P1.Y, l1.P2.X, l1.P2.Y);
            float det2 = det(l2.P1.X, l2.P1.Y, l2.P2.X, l2.P2.Y);
            float x1mx2 = l1.P1.X - l1.P2.X;
            float x3mx4 = l2.P1.X - l2.P2.X;
            float y1my2 = l1.P1.Y - l1.P2.Y;
            float y3my4 = l2.P1.Y - l2.P2.Y;

            /* Avoid parallel line */
            float denom = det(x1mx2, y1my2, x3mx4, y3my4);
            // A near-zero denominator means parallel or coincident lines. The 0.0001 threshold is
            // absolute, so very short defining segments are also rejected.
            if (Math.Abs(denom) < 0.0001)
            {
                return false;
            }

            float ix = det(det1, x1mx2, det2, x3mx4) / denom;
            float iy = det(det1, y1my2, det2, y3my4) / denom;
            intersection = new PointF(ix, iy);

            return true;
        }

        /// <summary>
        /// Get all the intersection point between the given line and rect.
        /// </summary>
        /// <param name="rect">The RectangleF to test</param>
        /// <param name="linePoint1">A Point on the line</param>
        /// <param name="linePoint2">Another Point on the line</param>
        /// <returns>All intersection point</returns>
        public static List<PointF>
            LineRectangleIntersection(
            RectangleF rect,
            PointF linePoint1,
            PointF linePoint2)
        {
            // Each predicate checks only the coordinate that varies along the edge. The other
            // coordinate is already fixed by the intersection with that edge line.
            var isPointOnCurrentSegment = new Predicate<PointF>(p => rect.Top <= p.Y && p.Y <= rect.Bottom);
            var isPointOnHorizontalSegment = new Predicate<PointF>(p => rect.Left <= p.X && p.X <= rect.Right);

            var result = new List<PointF>();
            PointF intersectPoint;
            var line = new LineF(linePoint1, linePoint2);
            
            // The edges are tested in the order left, right, top, bottom. A line through a corner
            // is added twice, and a line parallel to an edge gets no point from that edge.
            var currentSegment = new LineF(rect.Left, rect.Top, rect.Left, rect.Bottom);
            if (LineLineIntersection(line, currentSegment, out intersectPoint) && isPointOnCurrentSegment(intersectPoint))
            {
                result.Add(intersectPoint);
            }

            currentSegment = new LineF(rect.Right, rect.Top, rect.Right, rect.Bottom);
            if (LineLineIntersection(line, currentSegment, out intersectPoint) && isPointOnCurrentSegment(intersectPoint))
            {
                result.Add(intersectPoint);
            }

            currentSegment = new LineF(rect.Left, rect.Top, rect.Right, rect.Top);
            if (LineLineIntersection(line, currentSegment, out intersectPoint) && isPointOnHorizontalSegment(intersectPoint))
            {
                result.Add(intersectPoint);
            }

            currentSegment = new LineF(rect.Left, rect.Bottom, rect.Right, rect.Bottom);
            if (LineLineIntersection(line, currentSegment, out intersectPoint) && isPointOnHorizontalSegment(intersectPoint))
            {
                result.Add(intersectPoint);
            }

            // Holds 0 to 4 points, with possible duplicates at corners, in edge order rather than
            // along the line.
            return result;
        }
    }
}
