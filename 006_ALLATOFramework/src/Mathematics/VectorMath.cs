/*
 * Vector extension helpers that measure angles with WPF's Vector.AngleBetween, wrap the results in
 * the degree and radian angle types, test whether a vector lies inside the wedge spanned by two
 * others, and measure a point's distance from a line. Radian results first go through
 * AngleInDegrees, since Vector.AngleBetween returns degrees, and are then converted with
 * ToRadians.
 */
using System;
using System.Windows;

namespace ALLATO.Framework.Mathematics
{
    public static class VectorMath
    {
        /// <summary>
        /// The angle is measured from the vector to the x axis, so its sign follows that argument
        /// order.
        /// </summary>
        public static double CalculateAngle(this Vector argVector) { return Vector.AngleBetween(argVector, s_xAxisVector); }

        public static AngleInDegrees CalculateAngleInDegrees(this Vector argVector) { return new AngleInDegrees(CalculateAngle(argVector)); }
        public static AngleInRadians CalculateAngleInRadians(this Vector argVector) { return new AngleInDegrees(CalculateAngle(argVector)).ToRadians(); }

        public static double AngleBetween(this Vector argVectorA, Vector argVectorB) { return Vector.AngleBetween(argVectorA, argVectorB); }

        public static AngleInDegrees AngleBetweenInDegrees(this Vector argVectorA, Vector argVectorB)
        {
            return new AngleInDegrees(AngleBetween(argVectorA, argVectorB));
        }

        public static AngleInRadians AngleBetweenInRadians(this Vector argVectorA, Vector argVectorB)
        {
            return new AngleInDegrees(AngleBetween(argVectorA, argVectorB)).ToRadians();
        }

        /// <summary>
        /// Determines whether the given vector lays between the other two.
        /// </summary>
        /// <param name="argVBetween"></param>
        /// <param name="argV1"></param>
        /// <param name="argV2"></param>
        /// <returns></returns>
        public static bool IsVectorBetweenTwoOtherVectors(this Vector argVBetween, Vector argV1, Vector argV2)
        {
            // Both products are positive only when argVBetween lies on argV2's side of argV1 and
            // on argV1's side of argV2, which means strictly inside the narrower wedge; a
            // collinear vector yields zero and returns false.
            return Vector.CrossProduct(argV1, argVBetween) * Vector.CrossProduct(argV1, argV2) > 0 &&
                   Vector.CrossProduct(argV2, argVBetween) * Vector.CrossProduct(argV2, argV1) > 0;
        }

        public static double GetDistanceTo(this Vector argVector, Point argPoint)
        {
            Vector v1 = new Vector(argPoint.X - argVector.X, argPoint.Y - argVector.Y);
            // The unit normal to argVector makes the dot product below the perpendicular offset of
            // argPoint from the line through the origin along argVector.
            Vector v2 = new Vector(argVector.Y, -argVector.X);
            v2.Normalize();

            return Math.Abs(v1 * v2);
        }

        private static Vector s_xAxisVector = new Vector(1, 0);
    }
}
