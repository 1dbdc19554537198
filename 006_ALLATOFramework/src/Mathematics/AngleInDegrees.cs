using System;
using ALLATO.Common;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Mathematics;

namespace ALLATO.Framework.Mathematics
{
    #region AngleInDegrees struct

    /// <summary>
    /// This structure represents an angle, it carries various comparison and conversion methods as well.
    /// </summary>
    /// <seealso cref="AngleInRadians"/>
    public struct AngleInDegrees : IEquatable<AngleInDegrees>
    {
        /// <summary>
        /// Gets the value of this angle in degrees.
        /// </summary>
        public readonly double Value;

        /// <summary>
        /// Creates a new structure representing the specified angle.
        /// </summary>
        /// <param name="argAngleInDegrees"></param>
        public AngleInDegrees(double argAngleInDegrees) { Value = argAngleInDegrees; }

        #region Standard Angle Values.

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle360 = new AngleInDegrees(360);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle315 = new AngleInDegrees(315);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle270 = new AngleInDegrees(270);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle225 = new AngleInDegrees(225);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle180 = new AngleInDegrees(180);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle135 = new AngleInDegrees(135);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle90 = new AngleInDegrees(90);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle45 = new AngleInDegrees(45);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInDegrees Angle0 = new AngleInDegrees(0.0);

        #endregion

        #region Mathematical Operations.

        /// <summary>
        /// Simply adds the value of the two given angles.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInDegrees operator +(AngleInDegrees a, AngleInDegrees b) { return new AngleInDegrees(a.Value + b.Value); }

        /// <summary>
        /// Simply substracts the value of the second angle from the first one.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInDegrees operator -(AngleInDegrees a, AngleInDegrees b) { return new AngleInDegrees(a.Value - b.Value); }

        /// <summary>
        /// Simply multiplies the value of the two given angles.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInDegrees operator *(AngleInDegrees a, AngleInDegrees b) { return new AngleInDegrees(a.Value * b.Value); }

        /// <summary>
        /// Simply divides the value of the two given angles. (divides first by second)
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInDegrees operator /(AngleInDegrees a, AngleInDegrees b) { return new AngleInDegrees(a.Value / b.Value); }

        #endregion

        #region Comparison Methods.

        /// <summary>
        /// A simple greater operator that checks whether the value of the first specified angle is greater than the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator >(AngleInDegrees a, AngleInDegrees b) { return a.Value > b.Value; }

        /// <summary>
        /// A simple smaller operator that checks whether the value of the first specified angle is smaller than the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator <(AngleInDegrees a, AngleInDegrees b) { return a.Value < b.Value; }

        /// <summary>
        /// A simple greater equal operator that checks whether the value of the first specified angle is greater or the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator >=(AngleInDegrees a, AngleInDegrees b) { return a.Value >= b.Value; }

        /// <summary>
        /// A simple smaller equal operator that checks whether the value of the first specified angle is smaller or the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator <=(AngleInDegrees a, AngleInDegrees b) { return a.Value <= b.Value; }

        /// <summary>
        /// A simple equals operator that checks whether the value of the first specified angle is the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator ==(AngleInDegrees a, AngleInDegrees b) { return a.Value == b.Value; }

        /// <summary>
        /// A simple not equals operator that checks whether the value of the first specified angle is not the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator !=(AngleInDegrees a, AngleInDegrees b) { return a.Value != b.Value; }

        #endregion

        #region Equality Related Methods.

        /// <summary>
        /// Compares the value of this angle with the value of the specified angle and returns a boolean indicating whether both angles are equal.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        [Pure]
        public bool Equals(AngleInDegrees other) { return Value.Equals(other.Value); }

        /// <summary>
        /// Check whether the specified object qualifies for a valid and same <see cref="AngleInDegrees"/> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [Pure]
        public override bool Equals(object obj)
        {
            // A boxed null can never be an AngleInDegrees, so this returns before the type test;
            // the type test alone would also yield false.
            if (obj == null)
                return false;

            // The type test must come before the unboxing cast, otherwise a boxed AngleInRadians
            // or any other type would throw InvalidCastException instead of returning false.
            return obj is AngleInDegrees && Equals((AngleInDegrees)obj);
        }

        /// <summary>
        /// Calculates the hash code of this object.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public override int GetHashCode() { return Value.GetHashCode(); }

        #endregion

        #region Conversions

        /// <summary>
        /// Converts and returns the converted value of this angle into radians.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public AngleInRadians ToRadians()
        {
            // The factor is a float constant widened to double, so the result carries float
            // precision; 180 degrees gives a value close to but not exactly Math.PI, and
            // converting back with RADIANS_TO_DEGREES may not return exactly 180.
            return new AngleInRadians(Value * CircleMath.DEGREES_TO_RADIANS);
        }

        /// <summary>
        /// Gets the same angle as this one but within the normalized interval between 0 and 360 degrees.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public AngleInDegrees GetNormalized()
        {
            // WrapAround is given 0 and 360 as bounds; whether exactly 360 maps to 0 or stays 360
            // depends on WrapAround, and == on the results compares raw doubles, so 0 and 360
            // would count as different angles.
            return new AngleInDegrees(MathHelper.WrapAround(Value, 0, 360));
        }

        #endregion

        /// <summary>
        /// Gets the same angle as this one but flipped horizontaly. (X -> -X)
        /// </summary>
        /// <returns></returns>
        [Pure]
        public AngleInDegrees GetFlippedHorizontal()
        {
            // Negating the value mirrors the angle across the X axis, for example 30 becomes -30,
            // which is not inside 0 to 360 until GetNormalized is applied.
            return new AngleInDegrees(Value * -1);
        }
    }

    #endregion
}
