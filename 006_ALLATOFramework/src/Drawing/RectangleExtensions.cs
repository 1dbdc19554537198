using System;
using System.Drawing;
using ALLATO.Common;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Drawing
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// Deflates a <see cref="Rectangle"/> instance by a percentage.
        /// </summary>
        /// <param name="argSourceRectangle">The source rectangle.</param>
        /// <param name="argScalePercentage">A fractional percentage between 0 (default) and 1 (unchanged) to </param>
        public static Rectangle ReduceTo([NotNull] this Rectangle argSourceRectangle, float argScalePercentage)
        {
            // The result is centred in the source rectangle; for example, 100x50 at (100,200) and
            // 0.8 gives (110,205,80,40).
            float scalePercentage = MathHelper.Clamp(argScalePercentage, 0f, 1f);
            float restScale = (1f - scalePercentage) / 2f;
            return new Rectangle(
                argSourceRectangle.X + (int)Math.Round(restScale * argSourceRectangle.Width),
                argSourceRectangle.Y + (int)Math.Round(restScale * argSourceRectangle.Height),
                (int)Math.Round(scalePercentage * argSourceRectangle.Width),
                (int)Math.Round(scalePercentage * argSourceRectangle.Height));
        }

        public static double IoU(this RectangleF argA, RectangleF argB)
        {
            return MathHelper.IntersectionOverUnion(argA, argB);
        }

        [Pure]
        public static RectangleF Scale(this RectangleF argR, SizeF argScale)
        {
            // Position and size are both multiplied, so this scales about the coordinate origin,
            // not about the rectangle's own corner.
            return new RectangleF(argR.X * argScale.Width, argR.Y * argScale.Height, argR.Width * argScale.Width,
                argR.Height * argScale.Height);
        }
    }
}
