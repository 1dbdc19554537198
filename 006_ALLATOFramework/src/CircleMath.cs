using System;
using System.Windows;
using GARTARO.ResharperAnnotations;


namespace ALLATO.Framework
{
    /// <summary>
    /// Angle helpers built on AngleInDegrees and AngleInRadians, where 0 degrees points right and
    /// angles grow counter clockwise in screen space.
    /// </summary>
    public static class CircleMath
    {
        public const float RADIANS_TO_DEGREES = 57.29578f;
        public const float DEGREES_TO_RADIANS = 0.017453292f;


        [Pure]
        public static AngleInDegrees DistanceBetweenAngles(AngleInDegrees argAngle1, AngleInDegrees argAngle2, bool argMeasureCounterClockwise)
        {
            // Bring them in range 0 -> 360
            argAngle1 = argAngle1.GetNormalized();
            argAngle2 = argAngle2.GetNormalized();

            // Find the distance depending on which angle is biggest
            AngleInDegrees distance = argAngle2 >= argAngle1 ? argAngle2 - argAngle1 : AngleInDegrees.Angle360 - argAngle1 + argAngle2;

            // Depending on the way we want to measure in, we handle this
            if (argMeasureCounterClockwise == false)
            {
                // The clockwise distance is the complement of the counter clockwise one, so equal
                // angles give 360 rather than 0.
                return AngleInDegrees.Angle360 - distance;
            }
            else
            {
                return distance;
            }
        }


        [Pure]
        public static AngleInDegrees InterpolateAngles(AngleInDegrees argStartAngle, AngleInDegrees argEndAngle, bool argInterpolateCounterClockwise, double argValue)
        {
            // Find out what the angle we should travel across is
            AngleInDegrees travelAngle = DistanceBetweenAngles(argStartAngle, argEndAngle, argInterpolateCounterClockwise);

            // If we count counter clockwise, we should go with a positive value, else negative
            if (argInterpolateCounterClockwise == false)
            {
                // Clockwise travel is negative so that adding it to the start angle moves the
                // other way round.
                travelAngle = new AngleInDegrees(-travelAngle.Value);
            }

            // argValue is not clamped, so values outside 0..1 extrapolate past the end or before
            // the start and are then wrapped back into range.
            return new AngleInDegrees(argStartAngle.Value + travelAngle.Value * argValue).GetNormalized();
        }


        /// <summary>
        /// Shortest way round between two angles, always in the range 0 to 180.
        /// </summary>
        [Pure]
        private static AngleInDegrees SmallestPossibleDistanceBetweenAngles(AngleInDegrees argAngle1, AngleInDegrees argAngle2)
        {
            AngleInDegrees distance = DistanceBetweenAngles(argAngle1, argAngle2, false);

            if (distance > AngleInDegrees.Angle180)
            {
                return AngleInDegrees.Angle360 - distance;
            }
            else
            {
                return distance;
            }
        }


        /// <summary>
        /// Returns where argAngle lies along the arc from start to end as a fraction in 0..1;
        /// angles outside the arc snap to whichever end is nearer.
        /// </summary>
        [Pure]
        public static double RelativePosition(AngleInDegrees argStartAngle, AngleInDegrees argEndAngle, bool argMeasureCounterClockwise, AngleInDegrees argAngle)
        {
            AngleInDegrees totalDistanceToMeasure = DistanceBetweenAngles(argStartAngle, argEndAngle, argMeasureCounterClockwise);
            AngleInDegrees startDirectionDeltaAngle = DistanceBetweenAngles(argStartAngle, argAngle, argMeasureCounterClockwise);

            // As long as the smallest possible angle between the start and our argument angle is bigger than
            // the total distance to measure, we are clearly after the end angle
            if (SmallestPossibleDistanceBetweenAngles(argStartAngle, argAngle) > totalDistanceToMeasure)
            {
                return 1.0;
            }
            // If the smallest possible distance between the end angle and the argument angle is greater than
            // the total distance to measure then we are clearly at the beginning
            else if (SmallestPossibleDistanceBetweenAngles(argAngle, argEndAngle) > totalDistanceToMeasure)
            {
                return 0.0;
            }

            // A start equal to the end gives a 360 degree span clockwise but 0 counter clockwise,
            // and a zero span divides by zero here.
            double percentDone = startDirectionDeltaAngle.Value / totalDistanceToMeasure.Value;


            return Math.Max(0.0f, Math.Min(1.0f, percentDone));
        }


        [Pure]
        public static Point GetPointOnCircleFromAngle(double argDiameter, AngleInDegrees argAngle)
        {
            AngleInRadians rad = argAngle.ToRadians();

            double radius = argDiameter / 2.0;

            double x = Math.Cos(rad.Value) * radius;
            double y = Math.Sin(rad.Value) * radius;

            // Normalize to radius offset
            x += radius;
            // Y is flipped because screen coordinates grow downwards, and both axes are shifted by
            // the radius so the circle sits in a box from 0 to the diameter. For a diameter of 100
            // at 90 degrees this gives (50, 0).
            y = -y + radius;

            return new Point(x, y);
        }
    }
}
