using System;
using System.Windows;
using ALLATO.Framework.Mathematics;

namespace ALLATO.Framework.Drawing
{
    /// <summary>
    /// Static class that contains methods for performing geometric operations
    /// </summary>
    public static class GeometryHelper
    {

        /// <summary>
        /// Rotates a point around an origin by the given angle
        /// </summary>
        /// <param name="argPointToRotate">Point to rotate</param>
        /// <param name="argOrigin">Origin of the rotation</param>
        /// <param name="argAngle">Angle of the rotation</param>
        public static Point RotatePoint(Point argPointToRotate, Point argOrigin, AngleInDegrees argAngle)
        {
            return RotatePoint(argPointToRotate, argOrigin, argAngle.ToRadians());
        }

        /// <summary>
        /// Rotates a point around an origin by the given angle
        /// </summary>
        /// <param name="argPointToRotate">Point to rotate</param>
        /// <param name="argOrigin">Origin of the rotation</param>
        /// <param name="argAngle">Angle of the rotation</param>
        public static Point RotatePoint(Point argPointToRotate, Point argOrigin, AngleInRadians argAngle)
        {
            // This is the standard 2D rotation about the origin; in WPF's y-down space a positive
            // angle turns clockwise on screen.
            var cosAngle = Math.Cos(argAngle.Value);
            var sinAngle = Math.Sin(argAngle.Value);

            var translatedPoint = new Point(argPointToRotate.X - argOrigin.X, argPointToRotate.Y - argOrigin.Y);
            double newX = argOrigin.X + ((cosAngle * translatedPoint.X) - (sinAngle * translatedPoint.Y));
            double newY = argOrigin.Y + ((sinAngle * translatedPoint.X) + (cosAngle * translatedPoint.Y));

            return new Point(newX, newY);
        }

        /// <summary>
        /// Snaps a point's location to a cardinal vector relative to another point.
        /// </summary>
        /// <param name="argCurrentStylusPoint">The point to snap.</param>
        /// <param name="argOriginalStylusPoint">The origin point.</param>
        /// <returns>argCurrentStylusPoint, snapped to the vector.</returns>
        public static Point SnapPoint(Point argCurrentStylusPoint, Point argOriginalStylusPoint)
        {
            // Atan2 with Abs folds the angle into 0..180 degrees, and sign records whether the
            // point lies below (y-down) or above the origin.
            double angle = Math.Abs(Math.Atan2(argCurrentStylusPoint.Y - argOriginalStylusPoint.Y, argCurrentStylusPoint.X - argOriginalStylusPoint.X) * 180.0 / Math.PI);
            double sign = (argCurrentStylusPoint.Y >= argOriginalStylusPoint.Y ? 1 : -1);

            // The 0..180 range is cut into 45-degree sectors centred on 0, 45, 90, 135 and 180
            // degrees, and the point is pulled onto the nearest of those directions.
            if (angle < 22.5)
            {
                argCurrentStylusPoint.Y = argOriginalStylusPoint.Y;
            }
            else if (angle < 45)
            {
                // Near the diagonal, X is moved so the offset lies on the 45-degree line;
                // tan(±45°) is ±1, so dx becomes ±dy.
                argCurrentStylusPoint.X = argOriginalStylusPoint.X + ((argCurrentStylusPoint.Y - argOriginalStylusPoint.Y) / Math.Tan(sign * Math.PI * .25));
            }
            else if (angle < 67.5)
            {
                // Y is moved here instead so the offset lies on the 45-degree line; for example,
                // dx 10 below the origin gives dy 10.
                argCurrentStylusPoint.Y = argOriginalStylusPoint.Y + ((argCurrentStylusPoint.X - argOriginalStylusPoint.X) / Math.Tan(sign * Math.PI * .25));
            }
            else if (angle < 112.5)
            {
                argCurrentStylusPoint.X = argOriginalStylusPoint.X;
            }
            else if (angle < 135)
            {
                // For the 135-degree diagonal, tan(±135°) is ∓1, so the offset gets
                // opposite-signed components.
                argCurrentStylusPoint.Y = argOriginalStylusPoint.Y + ((argCurrentStylusPoint.X - argOriginalStylusPoint.X) / Math.Tan(sign * Math.PI * .75));
            }
            else if (angle < 157.5)
            {
                argCurrentStylusPoint.X = argOriginalStylusPoint.X + ((argCurrentStylusPoint.Y - argOriginalStylusPoint.Y) / Math.Tan(sign * Math.PI * .75));
            }
            else
            {
                argCurrentStylusPoint.Y = argOriginalStylusPoint.Y;
            }
            // Point is a struct, so the caller's point is not changed; only the returned copy is
            // snapped.
            return argCurrentStylusPoint;
        }

        /// <summary>
        /// Determines whether a point falls within the ellipse.
        /// </summary>
        public static bool IsInsideEllipse(Point argPointToTest, Point argEllipseCenter, double argRadiusHorizontal, double argRadiusVertical)
        {
            // Uses the ellipse equation (x/rx)² + (y/ry)² ≤ 1, so points on the boundary count as
            // inside; a zero radius gives infinity or NaN and the test returns false.
            Vector normalized = argPointToTest - argEllipseCenter;
            return Math.Pow(normalized.X, 2.0) / Math.Pow(argRadiusHorizontal, 2.0) +
                   Math.Pow(normalized.Y, 2.0) / Math.Pow(argRadiusVertical, 2.0) <= 1.0;
        }
    }
}
