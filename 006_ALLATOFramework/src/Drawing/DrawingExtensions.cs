using System;
using System.Drawing;
using System.Globalization;

namespace ALLATO.Framework.Drawing
{
    /// <summary>
    /// provide extensions for common drawing structures and calculations. 
    /// </summary>
    public static class DrawingExtensions
    {
        #region Methods (extensions for PointF )

        /// <summary>
        /// Calculates the distance between two given points.
        /// </summary>
        /// <param name="argPoint">The second point.</param>
        /// <returns>A float representing the distance between the two points.</returns>
        public static float DistanceTo(this PointF argSelf,
                                       PointF argPoint)
        {
            // The squares are summed in double before the single cast to float, so the result is
            // never negative; an infinite or NaN coordinate propagates. Example: (0,0) to (3,4)
            // gives 5.
            return (float)Math.Sqrt(Math.Pow((argPoint.Y - argSelf.Y), 2) +
                                    Math.Pow((argPoint.X - argSelf.X), 2));
        }

        /// <summary>
        /// The squared distance between the points, for comparing distances without the square root.
        /// </summary>
        public static float DistanceToSquared(this PointF argSelf, PointF argPoint)
        {
            var dx = argPoint.X - argSelf.X;
            var dy = argPoint.Y - argSelf.Y;
            return dx * dx + dy * dy;
        }
        #endregion Methods (PointF)

        #region Methods (RectangleF)

        /// <summary>
        /// Gets the center of the given rectangle.
        /// </summary>
        /// <returns>A <see cref="PointF"/> value representing the center of the given rectangle.</returns>
        public static PointF Center(this RectangleF argSelf)
        {
            // A negative width or height moves the centre left of X or above Y rather than
            // failing.
            return new PointF(argSelf.X + (argSelf.Width / 2), argSelf.Y + (argSelf.Height / 2));
        }
        #endregion Methods (RectangleF)

        #region Methods (Size, SizeF)

        /// <summary>
        /// Converts <paramref name="argSelf"/> to a String seperated by semicolon ';'. For example: "92;170"
        /// </summary>
        /// <param name="argSelf">The source object.</param>
        public static string ToStringSemicolon(this Size argSelf)
        {
            // Invariant culture keeps negative signs and digits fixed, so the text reads back the
            // same on any machine.
            return argSelf.Width.ToString(CultureInfo.InvariantCulture)
                + ";" + argSelf.Height.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts <paramref name="argSelf"/> to a String seperated by semicolon ';'. For example: "92;170"
        /// </summary>
        /// <param name="argSelf">The source object.</param>
        public static string ToStringSemicolon(this SizeF argSelf)
        {
            // Invariant culture keeps the decimal separator a period whatever the user's locale,
            // so the semicolon is the only field separator; a culture using ';' or ',' would
            // otherwise break parsing. Example: 92.5 by 170 gives "92.5;170".
            return argSelf.Width.ToString(CultureInfo.InvariantCulture)
                + ";" + argSelf.Height.ToString(CultureInfo.InvariantCulture);
        }
        #endregion Methods (Size, SizeF)
    }
}
