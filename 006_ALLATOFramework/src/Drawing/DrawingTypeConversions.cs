/*
 * Converts points, sizes and rectangles between WPF's double-based types and System.Drawing's int
 * and float types, as extension methods. Conversions into WPF widen the values and clamp negative
 * rectangle sizes to zero, because the WPF Rect constructor rejects negative width or height.
 * Conversions out of WPF either cast to float or round to the nearest integer.
 */
using System;
using System.Windows;

namespace ALLATO.Framework.Drawing
{
    /// <summary>
    /// Converters between WPF (System.Windows.*) types, i.e. double- and WinForms (System.Drawing.*) types, i.e. int-based types
    /// </summary>
    public static class DrawingTypeConversions
    {
        public static Point ToWPFPoint(this System.Drawing.Point argP)
        {
            return new Point(argP.X, argP.Y);
        }

        public static Point ToWPFPoint(this System.Drawing.PointF argP)
        {
            return new Point(argP.X, argP.Y);
        }

        public static Size ToWPFSize(this System.Drawing.Size argS)
        {
            return new Size(argS.Width, argS.Height);
        }

        public static Size ToWPFSize(this System.Drawing.SizeF argS)
        {
            return new Size(argS.Width, argS.Height);
        }

        public static Rect ToWPFRect(this System.Drawing.Rectangle argR)
        {
            // A Rectangle at (5,5) with width -3 becomes a Rect at (5,5) with width 0.
            return new Rect(argR.X, argR.Y, Math.Max(0, argR.Width), Math.Max(0, argR.Height));
        }

        public static Rect ToWPFRect(this System.Drawing.RectangleF argR)
        {
            return new Rect(argR.X, argR.Y, Math.Max(0, argR.Width), Math.Max(0, argR.Height));
        }

        public static System.Drawing.PointF ToPointF(this Point argP)
        {
            return new System.Drawing.PointF((float)argP.X, (float)argP.Y);
        }

        public static System.Drawing.Point ToRoundedPoint(this Point argP)
        {
            // The coordinates pass through float before Point.Round, so large or very precise
            // doubles lose precision before they are rounded.
            return System.Drawing.Point.Round(ToPointF(argP));
        }

        /// <summary>
        /// Gives the same result as ToPointF.
        /// </summary>
        public static System.Drawing.PointF ToDrawingPointF(this Point argP)
        {
            return new System.Drawing.PointF((float)argP.X, (float)argP.Y);
        }

        public static System.Drawing.SizeF ToSizeF(this Size argS)
        {
            return new System.Drawing.SizeF((float)argS.Width, (float)argS.Height);
        }

        public static System.Drawing.RectangleF ToRectangleF(this Rect argRect)
        {
            return new System.Drawing.RectangleF(
                (float)argRect.X,
                (float)argRect.Y,
                (float)argRect.Width,
                (float)argRect.Height
            );
        }

        /// <summary>
        /// Converter that rounds values to integers (i.e. for "pixel output", as in, an export result to resize)
        /// </summary>
        /// <param name="argP">Point to convert</param>
        public static System.Drawing.Point ToDrawingPointInt(this Point argP)
        {
            // Math.Round rounds midpoints to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4.
            return new System.Drawing.Point((int)Math.Round(argP.X), (int)Math.Round(argP.Y));
        }

        public static System.Drawing.Rectangle ToRectangleInt(this Rect argRect)
        {
            // Each field is rounded on its own, so the right edge can differ from the rounded
            // X+Width. X 0.5 and Width 0.5 give a Rectangle at 0 with width 0, although the right
            // edge 1.0 would round to 1.
            return new System.Drawing.Rectangle(
                (int)Math.Round(argRect.X),
                (int)Math.Round(argRect.Y),
                (int)Math.Round(argRect.Width),
                (int)Math.Round(argRect.Height)
            );
        }
    }
}
