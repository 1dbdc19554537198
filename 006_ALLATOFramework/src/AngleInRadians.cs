/*
 * Holds a radian count and mirrors AngleInDegrees operator for operator. Arithmetic and
 * comparisons act on the raw Value and return new instances without wrapping. Conversion depends
 * on CircleMath's float constant, and normalization on MathHelper.WrapAround with an upper bound
 * of two pi.
 */
using System;
using GARTARO.ResharperAnnotations;


namespace ALLATO.Framework
{
    public struct AngleInRadians
    {
        public static readonly AngleInRadians Angle360 = new AngleInRadians(360.0);
        public static readonly AngleInRadians Angle180 = new AngleInRadians(180.0);
        public static readonly AngleInRadians Angle0 = new AngleInRadians(0.0);

        /// <summary>
        /// Set only by the constructor; a default struct holds 0 radians.
        /// </summary>
        public readonly double Value;


        public AngleInRadians(double argAngleInRadians)
        {
            Value = argAngleInRadians;
        }


        [Pure]
        public static AngleInRadians operator +(AngleInRadians a, AngleInRadians b)
        {
            return new AngleInRadians(a.Value + b.Value);
        }


        [Pure]
        public static AngleInRadians operator -(AngleInRadians a, AngleInRadians b)
        {
            return new AngleInRadians(a.Value - b.Value);
        }


        /// <summary>
        /// Multiplies the raw values, so a scale factor must be passed as an angle: 1.5 * 2 gives
        /// 3.0.
        /// </summary>
        [Pure]
        public static AngleInRadians operator *(AngleInRadians a, AngleInRadians b)
        {
            return new AngleInRadians(a.Value * b.Value);
        }


        /// <summary>
        /// This is double division, so a zero divisor yields infinity or NaN instead of an
        /// exception.
        /// </summary>
        [Pure]
        public static AngleInRadians operator /(AngleInRadians a, AngleInRadians b)
        {
            return new AngleInRadians(a.Value / b.Value);
        }


        [Pure]
        public static bool operator >(AngleInRadians a, AngleInRadians b)
        {
            return a.Value > b.Value;
        }


        [Pure]
        public static bool operator <(AngleInRadians a, AngleInRadians b)
        {
            return a.Value < b.Value;
        }


        [Pure]
        public static bool operator >=(AngleInRadians a, AngleInRadians b)
        {
            return a.Value >= b.Value;
        }


        [Pure]
        public static bool operator <=(AngleInRadians a, AngleInRadians b)
        {
            return a.Value <= b.Value;
        }


        /// <summary>
        /// Compares with the double == operator, so NaN is never equal here, while Equals, through
        /// double.Equals, reports two NaN values as equal.
        /// </summary>
        [Pure]
        public static bool operator ==(AngleInRadians a, AngleInRadians b)
        {
            return a.Value == b.Value;
        }


        [Pure]
        public static bool operator !=(AngleInRadians a, AngleInRadians b)
        {
            return !(a.Value == b.Value);
        }


        [Pure]
        public bool Equals(AngleInRadians other)
        {
            return Value.Equals(other.Value);
        }


        [Pure]
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is AngleInRadians && Equals((AngleInRadians)obj);
        }


        /// <summary>
        /// Hashes Value alone, consistent with Equals.
        /// </summary>
        [Pure]
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }


        /// <summary>
        /// Multiplies by CircleMath.RADIANS_TO_DEGREES (57.29578f), so Math.PI radians gives about
        /// 180 degrees, not exactly 180.
        /// </summary>
        [Pure]
        public AngleInDegrees ToDegrees()
        {
            return new AngleInDegrees(Value * CircleMath.RADIANS_TO_DEGREES);
        }


        /// <summary>
        /// Wraps against 0 and Math.PI * 2.0 through MathHelper.WrapAround, the radian counterpart
        /// of the 0 to 360 range in AngleInDegrees.
        /// </summary>
        [Pure]
        public AngleInRadians GetNormalized()
        {
            return new AngleInRadians(MathHelper.WrapAround(Value, 0.0, Math.PI * 2.0));
        }
    }
}
