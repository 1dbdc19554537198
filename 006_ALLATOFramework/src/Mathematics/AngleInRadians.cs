using System;
using ALLATO.Common;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Mathematics;

namespace ALLATO.Framework.Mathematics
{
    #region AngleInRadians struct

    /// <summary>
    /// This structure represents an angle, it carries various comparison and conversion methods as well.
    /// </summary>
    /// <seealso cref="AngleInDegrees"/>
    public struct AngleInRadians : IEquatable<AngleInRadians>
    {
        /// <summary>
        /// Gets the value of this angle in radians.
        /// </summary>
        public readonly double Value;

        /// <summary>
        /// Creates a new structure representing the specified angle.
        /// </summary>
        /// <param name="argAngleInRadians"></param>
        public AngleInRadians(double argAngleInRadians) { Value = argAngleInRadians; }

        #region Standard Angle Values.

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInRadians Angle0 = new AngleInRadians(0.0);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInRadians AnglePiHalf = new AngleInRadians(Math.PI * 0.5);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInRadians AnglePi = new AngleInRadians(Math.PI);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInRadians AngleThreePiHalf = new AngleInRadians(Math.PI * 1.5);

        /// <summary>
        /// A standard angle value.
        /// </summary>
        public static readonly AngleInRadians AngleTwoPi = new AngleInRadians(Math.PI * 2);

        #endregion

        #region Mathematical Operations.

        /// <summary>
        /// Simply adds the value of the two given angles.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInRadians operator +(AngleInRadians a, AngleInRadians b) { return new AngleInRadians(a.Value + b.Value); }

        /// <summary>
        /// Simply substracts the value of the second angle from the first one.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInRadians operator -(AngleInRadians a, AngleInRadians b) { return new AngleInRadians(a.Value - b.Value); }

        /// <summary>
        /// Simply multiplies the value of the two given angles.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInRadians operator *(AngleInRadians a, AngleInRadians b) { return new AngleInRadians(a.Value * b.Value); }

        /// <summary>
        /// Simply divides the value of the two given angles. (divides first by second)
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static AngleInRadians operator /(AngleInRadians a, AngleInRadians b) { return new AngleInRadians(a.Value / b.Value); }

        #endregion

        #region Comparison Methods.

        /// <summary>
        /// A simple greater operator that checks whether the value of the first specified angle is greater than the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator >(AngleInRadians a, AngleInRadians b) { return a.Value > b.Value; }

        /// <summary>
        /// A simple smaller operator that checks whether the value of the first specified angle is smaller than the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator <(AngleInRadians a, AngleInRadians b) { return a.Value < b.Value; }

        /// <summary>
        /// A simple greater equal operator that checks whether the value of the first specified angle is greater or the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator >=(AngleInRadians a, AngleInRadians b) { return a.Value >= b.Value; }

        /// <summary>
        /// A simple smaller equal operator that checks whether the value of the first specified angle is smaller or the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator <=(AngleInRadians a, AngleInRadians b) { return a.Value <= b.Value; }

        /// <summary>
        /// A simple equals operator that checks whether the value of the first specified angle is the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator ==(AngleInRadians a, AngleInRadians b) { return a.Value == b.Value; }

        /// <summary>
        /// A simple not equals operator that checks whether the value of the first specified angle is not the same as the value of the second specified angle.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Pure]
        public static bool operator !=(AngleInRadians a, AngleInRadians b) { return a.Value != b.Value; }

        #endregion

        #region Equality Related Methods.

        /// <summary>
        /// Compares the value of this angle with the value of the specified angle and returns a boolean indicating whether both angles are equal.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        [Pure]
        public bool Equals(AngleInRadians other) { return Value.Equals(other.Value); }

        /// <summary>
        /// Check whether the specified object qualifies for a valid and same <see cref="AngleInRadians"/> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [Pure]
        public override bool Equals(object obj)
        {
            // A null object can never be an AngleInRadians, so false is returned before the type
            // test.
            if (obj == null)
                return false;

            // The type test guards the unboxing cast; an AngleInDegrees with the same Value is a
            // different type and compares unequal here.
            return obj is AngleInRadians && Equals((AngleInRadians) obj);
        }

        /// <summary>
        /// Calculates the hash code of this object.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public override int GetHashCode() { return Value.GetHashCode(); }

        #endregion

        #region Conversions.

        /// <summary>
        /// Converts and returns the converted value of this angle into degrees.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public AngleInDegrees ToDegrees()
        {
            // Uses the float constant widened to double, so Math.PI becomes roughly but not
            // exactly 180 degrees.
            return new AngleInDegrees(Value * CircleMath.RADIANS_TO_DEGREES);
        }

        /// <summary>
        /// Gets the same angle as this one but within the normalized interval between 0 and 2PI radians.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public AngleInRadians GetNormalized()
        {
            // The upper bound is 2 PI computed in double, while ToRadians uses a float factor, so
            // 360 degrees converted may land just beside 2 PI and wrap differently than expected.
            return new AngleInRadians(MathHelper.WrapAround(Value, 0, Math.PI * 2));
        }

        #endregion
    }

    #endregion
}
