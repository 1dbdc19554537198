/*
 * Drawing helpers for WPF DrawingContext and WinForms Graphics. DrawRepairArrow draws a shaft with
 * a two-winged head twice: first with the background pen shifted by the shadow vector, then with
 * the foreground pen in place. Each wing comes from rotating the source point 45 degrees either
 * way around the target and stepping a fixed length along that direction. FillRoundedRectangle
 * fills the path from GraphicsPaths.RoundedRectangle, and DrawArc strokes an arc of the ellipse
 * inscribed in a rectangle.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media;

namespace ALLATO.Framework.Drawing
{
    public static class GraphicsExtensions
    {
        #region WPF

        public static void DrawRepairArrow(this DrawingContext argDrawingContext, Pen argForeground, Pen argBackground, double argWingLength, Point argSource, Point argTarget, Vector argShadowVector)
        {
            Point shadowSource = argSource + argShadowVector;
            Point shadowTarget = argTarget + argShadowVector;

            // The shadow goes down first so the foreground line and head cover it where they
            // overlap.
            argDrawingContext.DrawLine(argBackground, shadowSource, shadowTarget);
            DrawArrowHead(argDrawingContext, argBackground, shadowSource, shadowTarget, argWingLength);

            argDrawingContext.DrawLine(argForeground, argSource, argTarget);
            DrawArrowHead(argDrawingContext, argForeground, argSource, argTarget, argWingLength);
        }

        private static void DrawArrowHead(DrawingContext argDrawingContext, Pen argPen, Point argSource, Point argTarget, double argWingLength)
        {
            var rotate1 = new RotateTransform(45, argTarget.X, argTarget.Y);
            var rotate2 = new RotateTransform(-45, argTarget.X, argTarget.Y);
            Point wing1 = GetArrowWingPoint(argSource, argTarget, rotate1, argWingLength);
            Point wing2 = GetArrowWingPoint(argSource, argTarget, rotate2, argWingLength);

            argDrawingContext.DrawLine(argPen, argTarget, wing1);
            argDrawingContext.DrawLine(argPen, argTarget, wing2);
        }

        private static Point GetArrowWingPoint(Point argSource, Point argTarget, RotateTransform argRotateTransform, double argWingLength)
        {
            var transforms = new TransformGroup();
            transforms.Children.Add(argRotateTransform);
            // Rotating the source about the target turns the target-to-source direction by 45
            // degrees. For source (0,0), target (10,0) and wing length 3, the two wings end near
            // (7.88, 2.12) and (7.88, -2.12).
            Vector wingVector = transforms.Transform(argSource) - argTarget;
            wingVector.Normalize();
            wingVector *= argWingLength;

            return argTarget + wingVector;
        }
        #endregion

        #region Winforms

        public static void FillRoundedRectangle(this System.Drawing.Graphics argGraphics, System.Drawing.Brush argBrush, int argX, int argY, int argWidth, int argHeight, int argCornerRadius)
        {
            // The path is disposed after filling because GraphicsPath holds a GDI+ handle.
            using (GraphicsPath path = GraphicsPaths.RoundedRectangle(argX, argY, argWidth, argHeight, argCornerRadius))
            {
                argGraphics.FillPath(argBrush, path);
            }
        }
        #endregion




        /// <summary>
        /// from http://stackoverflow.com/a/7108553/368354
        /// </summary>
        public static void DrawArc(this DrawingContext argDc, Pen argPen, Rect argRect, double argStartDegrees, double argSweepDegrees)
        {
            double startRadians = argStartDegrees * (float)(Math.PI / 180);
            double sweepRadians = argSweepDegrees * (float)(Math.PI / 180);
            var radii = new Size(argRect.Width / 2, argRect.Height / 2);
            // Both points lie on the ellipse inscribed in argRect: the centre plus cos and sin
            // scaled by the radii. Angles grow clockwise on screen because WPF's y axis points
            // down. For a 100x100 rect at (0,0), start 0 and sweep 90 give start (100,50) and end
            // (50,100).
            var startPoint = new Point(argRect.X + radii.Width + (Math.Cos(startRadians) * radii.Width),
                argRect.Y + radii.Height + (Math.Sin(startRadians) * radii.Height));
            var endPoint = new Point(argRect.X + radii.Width + (Math.Cos(startRadians + sweepRadians) * radii.Width),
                argRect.Y + radii.Height + (Math.Sin(startRadians + sweepRadians) * radii.Height));

            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                SweepDirection direction = (argSweepDegrees < 0) ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                ctx.BeginFigure(startPoint, isFilled: false, isClosed: false);

                // Two arcs can join the same endpoints, so the large-arc flag is set for sweeps
                // over 180 degrees and the direction follows the sign of the sweep.
                bool isLargeArc = Math.Abs(argSweepDegrees) > 180;
                ctx.ArcTo(endPoint, radii, rotationAngle: 0, isLargeArc, direction, isStroked: true, isSmoothJoin: false);
            }
            // The null brush leaves the arc unfilled; only the pen strokes it.
            argDc.DrawGeometry(brush: null, argPen, geometry);
        }
    }
}
