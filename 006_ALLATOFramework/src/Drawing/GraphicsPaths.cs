/*
 * Builds GDI+ paths for rounded rectangles and capsules. RoundedRectangle chooses the shape from
 * the radius: a plain rectangle when the radius is zero or negative, a capsule from Capsule when
 * it reaches half the shorter side, and otherwise four quarter arcs closed into one figure.
 * Capsule puts half circles, whose diameter is the shorter side, on both ends of the longer side,
 * or draws an ellipse when the sides are equal. Callers receive a new GraphicsPath and must
 * dispose it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ALLATO.Framework.Drawing
{
    public static class GraphicsPaths
    {
        /// <summary>
        /// Creates rounded rectangled, please note that if corner radius is at least half of the smaller side, a capsule is returned
        /// </summary>
        public static GraphicsPath RoundedRectangle(float argX, float argY, float argWidth, float argHeight, float argCornerRadius)
        {
            // http://stackoverflow.com/questions/23863362/gdi-draw-rounded-rectangle

            var path = new GraphicsPath();
            RectangleF rect = new RectangleF(argX, argY, argWidth, argHeight);

            if (argCornerRadius <= 0f)
            {
                path.AddRectangle(rect);
                return path;
            }

            // With width 40, height 20 and radius 10, 10 >= 20/2, so a capsule is returned instead
            // of corner arcs that would already span the whole height.
            if (argCornerRadius >= (Math.Min(argWidth, argHeight) / 2.0))
            {
                return Capsule(argX, argY, argWidth, argHeight);
            }

            float diameter = argCornerRadius * 2;
            // One diameter-sized square moves clockwise round the corners from the top left. GDI+
            // joins consecutive arcs in a figure with straight lines, and those lines form the
            // edges.
            var arcRect = new RectangleF(argX, argY, diameter, diameter);
            path.AddArc(arcRect, 180, 90); // top left
            arcRect.X = rect.Right - diameter;
            path.AddArc(arcRect, 270, 90); // top right
            arcRect.Y = rect.Bottom - diameter;
            path.AddArc(arcRect, 0, 90); // bottom right
            arcRect.X = rect.Left;
            path.AddArc(arcRect, 90, 90); // bottom left
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// http://stackoverflow.com/questions/23863362/gdi-draw-rounded-rectangle
        /// </summary>
        public static GraphicsPath RoundedRectangle(RectangleF argRect, float argCornerRadius)
        {
            return RoundedRectangle(argRect.X, argRect.Y, argRect.Width, argRect.Height, argCornerRadius);
        }

        /// <summary>
        /// http://stackoverflow.com/questions/23863362/gdi-draw-rounded-rectangle
        /// </summary>
        public static GraphicsPath RoundedRectangle(Rectangle argRect, int argCornerRadius)
        {
            // The int overload converts to float and reuses the same logic.
            return RoundedRectangle(argRect.X, argRect.Y, argRect.Width, argRect.Height, argCornerRadius);
        }

        public static GraphicsPath Capsule(float argX, float argY, float argWidth, float argHeight)
        {
            var path = new GraphicsPath();
            var rect = new RectangleF(argX, argY, argWidth, argHeight);
            try
            {
                // http://stackoverflow.com/questions/23863362/gdi-draw-rounded-rectangle
                RectangleF arcRect;
                if (argWidth > argHeight)
                {
                    // Wider than tall: the end caps have the height as diameter. The left cap
                    // sweeps 180 degrees from 90 (bottom) round the left side, and the right cap
                    // sweeps from 270 (top) round the right side.
                    float diameter = argHeight;
                    arcRect = new RectangleF(argX, argY, diameter, diameter);
                    path.AddArc(arcRect, 90, 180);
                    arcRect.X = rect.Right - diameter;
                    path.AddArc(arcRect, 270, 180);
                }
                else if (argHeight > argWidth)
                {
                    // Taller than wide: the caps use the width as diameter. The top cap sweeps
                    // from 180 over the top, and the bottom cap sweeps from 0 under the bottom.
                    float diameter = argWidth;
                    arcRect = new RectangleF(argX, argY, diameter, diameter);
                    path.AddArc(arcRect, 180, 180);
                    arcRect.Y = rect.Bottom - diameter;
                    path.AddArc(arcRect, 0, 180);
                }
                else
                {
                    path.AddEllipse(rect);
                }
            }
            catch (Exception)
            {
                // If adding the arcs throws, the path falls back to an ellipse with the same
                // bounds.
                path.AddEllipse(rect);
            }
            finally
            {
                // CloseFigure sits in finally, so the outline is closed in every branch, including
                // the fallback.
                path.CloseFigure();
            }
            return path;
        }

        public static GraphicsPath Capsule(RectangleF argRect)
        {
            return Capsule(argRect.X, argRect.Y, argRect.Width, argRect.Height);
        }

        public static GraphicsPath Capsule(Rectangle argRect)
        {
            return Capsule(argRect.X, argRect.Y, argRect.Width, argRect.Height);
        }
    }
    
}
