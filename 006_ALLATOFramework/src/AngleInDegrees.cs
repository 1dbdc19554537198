/*
 * Wraps a degree count in a value type, so it cannot be mixed with the sibling AngleInRadians
 * except through ToRadians or ToDegrees. Every operator works on the raw Value and returns a new
 * instance. No operator normalizes, so 350 + 20 gives 370 until GetNormalized is called. Equality
 * and hashing both rest on the single Value field.
 */
using GARTARO.ResharperAnnotations;


namespace ALLATO.Framework
{
    public struct AngleInDegrees
    {
        public static readonly AngleInDegrees Angle360 = new AngleInDegrees(360.0);
        public static readonly AngleInDegrees Angle270 = new AngleInDegrees(270.0);
        public static readonly AngleInDegrees Angle180 = new AngleInDegrees(180.0);
        public static readonly AngleInDegrees Angle90 = new AngleInDegrees(90.0);
        public static readonly AngleInDegrees Angle0 = new AngleInDegrees(0.0);

        /// <summary>
        /// Set only by the constructor; a default struct holds 0.
        /// </summary>
        public readonly double Value;


        public AngleInDegrees(double argAngleInDegrees)
        {
            Value = argAngleInDegrees;
        }


        [Pure]
        public static AngleInDegrees operator +(AngleInDegrees a, AngleInDegrees b)
        {
            return new AngleInDegrees(a.Value + b.Value);
        }


        [Pure]
        public static AngleInDegrees operator -(AngleInDegrees a, AngleInDegrees b)
        {
            return new AngleInDegrees(a.Value - b.Value);
        }


        /// <summary>
        /// Multiplies the two raw values, so a scale factor must itself be wrapped as an angle: 90
        /// * 2 gives 180.
        /// </summary>
        [Pure]
        public static AngleInDegrees operator *(AngleInDegrees a, AngleInDegrees b)
        {
            return new AngleInDegrees(a.Value * b.Value);
        }


        /// <summary>
        /// This is plain double division, so dividing by a zero angle gives infinity or NaN instead
        /// of throwing.
        /// </summary>
        [Pure]
        public static AngleInDegrees operator /(AngleInDegrees a, AngleInDegrees b)
        {
            return new AngleInDegrees(a.Value / b.Value);
        }


        [Pure]
        public static bool operator >(AngleInDegrees a, AngleInDegrees b)
        {
            return a.Value > b.Value;
        }


        [Pure]
        public static bool operator <(AngleInDegrees a, AngleInDegrees b)
        {
            return a.Value < b.Value;
        }


        [Pure]
        public static bool operator >=(AngleInDegrees a, AngleInDegrees b)
        {
            return a.Value >= b.Value;
        }


        [Pure]
        public static bool operator <=(AngleInDegrees a, AngleInDegrees b)
        {
            return a.Value <= b.Value;
        }


        /// <summary>
        /// Uses the double == operator, so an angle holding NaN is never equal to itself here. The
        /// Equals method below uses double.Equals, which treats two NaN values as equal.
        /// </summary>
        [Pure]
        public static bool operator ==(AngleInDegrees a, AngleInDegrees b)
        {
            return a.Value == b.Value;
        }


        [Pure]
        public static bool operator !=(AngleInDegrees a, AngleInDegrees b)
        {
            return !(a.Value == b.Value);
        }


        [Pure]
        public bool Equals(AngleInDegrees other)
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

            return obj is AngleInDegrees && Equals((AngleInDegrees)obj);
        }


        /// <summary>
        /// Hashes only Value, matching what Equals compares.
        /// </summary>
        [Pure]
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }


        /// <summary>
        /// Multiplies by CircleMath.DEGREES_TO_RADIANS, a float constant widened to double, so 180
        /// degrees gives a value close to Math.PI but not exactly equal to it.
        /// </summary>
        [Pure]
        public AngleInRadians ToRadians()
        {
            return new AngleInRadians(Value * CircleMath.DEGREES_TO_RADIANS);
        }


        /// <summary>
        /// Passes Value to MathHelper.WrapAround with bounds 0 and 360 and returns a new instance;
        /// this instance is unchanged.
        /// </summary>
        [Pure]
        public AngleInDegrees GetNormalized()
        {
            return new AngleInDegrees(MathHelper.WrapAround(Value, 0.0, 360.0));
        }
    }
}
