using System;
using System.Windows;
using ALLATO.Common;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Mathematics;

namespace ALLATO.Framework.Mathematics
{
    #region CircleMath static class

    /// <summary>
    /// Helpers for angles on a circle; every angle method here works in degrees and normalises its
    /// inputs to 0..360 first.
    /// </summary>
    public static class CircleMath
    {
        /// <summary>
        /// Float literals: both factors are held with float precision, about seven significant
        /// digits, even though all angle values are doubles.
        /// </summary>
        public const float RADIANS_TO_DEGREES = 57.29578f;
        public const float DEGREES_TO_RADIANS = 0.0174532924f;

        /// <summary>
        /// Calculates the distance between two angles.
        /// </summary>
        /// <param name="argAngle1"></param>
        /// <param name="argAngle2"></param>
        /// <param name="argMeasureCounterClockwise"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInDegrees DistanceBetweenAngles(AngleInDegrees argAngle1, AngleInDegrees argAngle2, bool argMeasureCounterClockwise)
        {
            // Both angles are normalised first so that, for example, -90 and 270 compare and
            // subtract as the same angle.
            argAngle1 = argAngle1.GetNormalized();
            argAngle2 = argAngle2.GetNormalized();

            // Equal angles return 0 rather than 360, so a full turn is never reported as a
            // distance.
            if (argAngle1 == argAngle2) return AngleInDegrees.Angle0;

            // If the second angle is behind the first, the distance wraps through 360: from 300 to
            // 30 gives (360 - 300) + 30 = 90.
            AngleInDegrees result = argAngle1 < argAngle2 ?
                argAngle2 - argAngle1 :
                (AngleInDegrees.Angle360 - argAngle1) + argAngle2;

            // The clockwise distance is the remainder of the circle: from 300 to 30 clockwise
            // gives 360 - 90 = 270.
            return argMeasureCounterClockwise ?
                result :
                AngleInDegrees.Angle360 - result;
        }

        /// <summary>
        /// Interpolates a value between <paramref name="argStartAngle"/> and <paramref name="argEndAngle"/>.
        /// </summary>
        /// <param name="argStartAngle"></param>
        /// <param name="argEndAngle"></param>
        /// <param name="argInterpolateCounterClockwise"></param>
        /// <param name="argValue">The value between 0 and 1 to interpolate between the two angles.</param>
        /// <returns></returns>
        [Pure]
        public static AngleInDegrees InterpolateAngles(AngleInDegrees argStartAngle, AngleInDegrees argEndAngle, bool argInterpolateCounterClockwise,
                                                       double argValue)
        {
            // The distance is always a positive amount in the requested direction, from 0 up to
            // below 360.
            AngleInDegrees distanceBetweenAngles = DistanceBetweenAngles(argStartAngle, argEndAngle, argInterpolateCounterClockwise);

            // Clockwise travel decreases the angle, so the distance is negated before scaling:
            // start 30, end 300 clockwise is 90, giving 30 + (-90 * 0.5) = -15, normalised to 345.
            if (!argInterpolateCounterClockwise) distanceBetweenAngles = new AngleInDegrees(-distanceBetweenAngles.Value);

            // argValue is not clamped; values outside 0..1 go beyond either end and are only
            // wrapped back into 0..360.
            return new AngleInDegrees(argStartAngle.Value + (distanceBetweenAngles.Value * argValue)).GetNormalized();
        }

        /// <summary>
        /// Calculates the relative percentage position of the given angle between <paramref name="argStartAngle"/> and <paramref name="argEndAngle"/>. This does NOT interpolate between angle, it provides a relative percentage positional value.
        /// </summary>
        /// <param name="argStartAngle"></param>
        /// <param name="argEndAngle"></param>
        /// <param name="argMeasureCounterClockwise"></param>
        /// <param name="argAngle"></param>
        /// <returns></returns>
        [Pure]
        public static double RelativePosition(AngleInDegrees argStartAngle, AngleInDegrees argEndAngle, bool argMeasureCounterClockwise, AngleInDegrees argAngle)
        {
            // This span is the reference against which the angle's position is measured; equal
            // start and end make it 0, so the division further down becomes 0/0 (NaN) unless an
            // early return fires.
            AngleInDegrees distanceBetweenStartAndEndAngles =
                DistanceBetweenAngles(argStartAngle, argEndAngle, argMeasureCounterClockwise);

            // An angle nearer to the start than the whole span, by the shortest way, but past the
            // span is treated as beyond the end; these tests decide clamping before the ratio is
            // taken.
            if (SmallestPossibleDistanceBetweenAngles(argStartAngle, argAngle) > distanceBetweenStartAndEndAngles)
                return 1;
            // Checked second, so an angle failing both tests yields 1, not 0.
            if (SmallestPossibleDistanceBetweenAngles(argAngle, argEndAngle) > distanceBetweenStartAndEndAngles)
                return 0;

            // The angle from start to angle.
            double distance = DistanceBetweenAngles(argStartAngle, argAngle, argMeasureCounterClockwise).Value;

            // The whole distance.
            double wholeDistance = distanceBetweenStartAndEndAngles.Value;

            // Start 0, end 90 counter-clockwise, angle 30 gives 30 / 90 = 0.333.
            double relativeDistance = distance / wholeDistance;

            // Clip between 0 and 1!
            return Math.Max(0, Math.Min(1, relativeDistance));
        }

        /// <summary>
        /// Calculates and returns the point on a circle (with given diameter) from a given angle.
        /// </summary>
        /// <param name="argDiameter"></param>
        /// <param name="argAngle"></param>
        /// <returns></returns>
        [Pure]
        public static Point GetPointOnCircleFromAngle(double argDiameter, AngleInDegrees argAngle)
        {
            // 0 degrees points to the right edge and 90 degrees to the top, as in a standard
            // mathematical circle.
            AngleInRadians angleInRadians = argAngle.ToRadians();

            double r = argDiameter / 2;

            double x = Math.Cos(angleInRadians.Value) * r;
            double y = Math.Sin(angleInRadians.Value) * r;

            // Shifting by r moves the centre to (r, r), so points lie in the square from 0 to the
            // diameter, as for a WPF element's bounding box.
            x = x + r;
            // Y is negated because screen Y grows downwards; with diameter 100, 90 degrees gives
            // (50, 0).
            y = -y + r;

            return new Point(x, y);
        }

        /// <summary>
        /// True only when the inner circle lies strictly inside; touching the outer edge from
        /// inside returns false.
        /// </summary>
        public static bool IsCircleInsideCircle(Point argOuterCircleCenter, double argOuterCircleRadius,
                                                Point argInnerCircleCenter, double argInnerCircleRadius)
        {
            double distance = MathHelper.Distance(argOuterCircleCenter, argInnerCircleCenter);

            // The inner circle's farthest point is its centre distance plus its radius, which must
            // stay below the outer radius.
            return argOuterCircleRadius > argInnerCircleRadius + distance;
        }

        /// <summary>
        /// Calculates the smallest possible distance between two angles, in other words, this calculates the position of two angles relatively to each other and takes the smallest possible distance result, the result will range from 0 to 180.
        /// </summary>
        /// <param name="argAngle1"></param>
        /// <param name="argAngle2"></param>
        /// <returns></returns>
        [Pure]
        static AngleInDegrees SmallestPossibleDistanceBetweenAngles(AngleInDegrees argAngle1, AngleInDegrees argAngle2)
        {
            // The clockwise distance is folded to the shorter way round, so 0..180 is returned; 10
            // to 350 gives 20.
            AngleInDegrees distance = DistanceBetweenAngles(argAngle1, argAngle2, false);
            return distance <= AngleInDegrees.Angle180 ? distance : AngleInDegrees.Angle360 - distance;
        }
    }

    #endregion
}
