using System;

namespace ALLATO.Common.ImageCore
{
    /// <summary>
    /// Represents a rational number.
    /// </summary>
    public struct Rational : IFormattable, IComparable<Rational>
    {
        /// <summary>
        /// default(Rational) has numerator 0 and denominator 0; the comparison and formatting code
        /// treat any zero numerator as zero, so this still equals 0/1.
        /// </summary>
        public static readonly Rational Zero = new Rational();
        public static readonly Rational One = new Rational(1,1);

        //Had to use these instead of properties to get default
        //(0=0.0=+0.0=-0.0) to compare equal.
        private int numerator;
        private int denominator;

        /// <summary>
        /// Constructs a <see cref="Rational"/> from a a numerator and a denominator.
        /// </summary>
        /// <param name="numerator">Numerator N.</param>
        /// <param name="denominator">Denominator N.</param>
        /// <remarks>
        /// Denominator must not be zero unless the numerator is zero.
        /// </remarks>
        public Rational(int numerator, int denominator)
        {
            // 0/0 is allowed so that the default struct value can be rebuilt through this
            // constructor, as Simplify(Rational) does.
            if (denominator == 0 && numerator != 0)
                throw new DivideByZeroException();

            // The sign is kept on the numerator, so the denominator is positive, except for 0/0.
            // For example, 3/-4 is stored as -3/4. CompareTo relies on this.
            if (denominator > 0)
            {
                this.numerator = numerator;
                this.denominator = denominator;
            }
            else
            {
                this.numerator = -numerator;
                this.denominator = -denominator;
            }
        }

        public int Numerator
        {
            get { return numerator; }
        }

        public int Denominator
        {
            get { return denominator; }
        }

        public static implicit operator Rational(int a)
        {
            return new Rational(a, 1);
        }

        //Addition
        public static Rational operator +(Rational a, Rational b)
        {
            return Add(a, b);
        }

        public static Rational Add(Rational a, Rational b)
        {
            int lcd = LowestCommonDenominator(a, b);

            // The zero checks come after the LCD is computed, but that call returns 0 when a
            // denominator is 0. Returning early keeps a 0/0 operand from ever being divided by.
            if (a == Zero) return b;
            if (b == Zero) return a;

            // Values are not reduced first, so the products can overflow int without warning.
            // Example: 1/6 + 1/4 gives LCD 12, so (1*12/6)+(1*12/4) = 5, which is 5/12.
            return new Rational((a.numerator * lcd / a.denominator) + (b.numerator * lcd / b.denominator), lcd);
        }

        //Subtraction
        public static Rational operator -(Rational a, Rational b)
        {
            return Subtract(a, b);
        }

        public static Rational Subtract(Rational a, Rational b)
        {
            int lcd = LowestCommonDenominator(a, b);

            // 0 - b is returned as -b; this also covers a default 0/0 value for a.
            if (a == Zero) return Negate(b);
            if (b == Zero) return a;

            return new Rational(
                (a.numerator * lcd / a.denominator) - (b.numerator * lcd / b.denominator), lcd
            );
        }

        //Negation
        public static Rational operator -(Rational a)
        {
            return Negate(a);
        }

        public static Rational Negate(Rational a)
        {
            return new Rational(-a.numerator, a.denominator);
        }

        //Multiplication
        public static Rational operator *(Rational a, Rational b)
        {
            return Multiply(a, b);
        }

        /// <summary>
        /// The result is not simplified, so denominators grow with each operation. For example, 1/2
        /// * 2/3 gives 2/6.
        /// </summary>
        public static Rational Multiply(Rational a, Rational b)
        {
            return new Rational(a.numerator * b.numerator, a.denominator * b.denominator);
        }

        //Division
        public static Rational operator /(Rational a, Rational b)
        {
            return Divide(a, b);
        }

        public static Rational Divide(Rational a, Rational b)
        {
            // Dividing by a zero-valued Rational makes the denominator zero, and the constructor
            // throws DivideByZeroException unless a is also zero.
            return new Rational(a.numerator * b.denominator, a.denominator * b.numerator);
        }

        //Comparison
        public int CompareTo(Rational other)
        {
            // Zero is handled by sign alone, so 0/0, 0/1 and 0/5 all compare equal and never reach
            // the cross-multiplication.
            if (numerator == 0)
            {
                return 0.CompareTo(other.numerator);
            }
            else if (other.numerator == 0)
            {
                return 0.CompareTo(-numerator);
            }
            else
            {
                // The cross-multiplication is only correct because both denominators are positive.
                // It returns the signed difference rather than -1/0/1, and that difference can
                // overflow for large parts.
                return numerator * other.denominator - denominator * other.numerator;
            }
        }

        public static bool operator <(Rational a, Rational b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(Rational a, Rational b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <=(Rational a, Rational b)
        {
            return a.CompareTo(b) <= 0;
        }

        public static bool operator >=(Rational a, Rational b)
        {
            return a.CompareTo(b) >= 0;
        }

        /// <summary>
        /// Equality compares values, so 1/2 == 2/4.
        /// </summary>
        public static bool operator ==(Rational a, Rational b)
        {
            return a.CompareTo(b) == 0;
        }

        public static bool operator !=(Rational a, Rational b)
        {
            return a.CompareTo(b) != 0;
        }

        //Helper functions
        private static int LowestCommonDenominator(Rational a, Rational b)
        {
            return LowestCommonMultiple(a.denominator, b.denominator);
        }

        /// <summary>
        /// Returns 0 when either denominator is 0; callers must not divide by the result in that
        /// case.
        /// </summary>
        private static int LowestCommonMultiple(int a, int b)
        {
            if (a == 0 || b == 0) return 0;
            // The a*b product can overflow before the division; for example, 6 and 4 give 24/2 =
            // 12.
            return (a * b) / GreatestCommonDivisor(a, b);
        }

        /// <summary>
        /// Euclid's algorithm with the remainder taken from the larger value. A negative input can
        /// loop forever, so callers pass magnitudes.
        /// </summary>
        private static int GreatestCommonDivisor(int a, int b)
        {
            while (a != 0 && b != 0)
            {
                if (a > b)
                    a %= b;
                else
                    b %= a;
            }

            if (a == 0)
                return b;
            return a;
        }

        //Public instance methods
        /// <summary>
        /// Modifies the value of the rational to its lowest common denominator.
        /// </summary>
        public void Simplify()
        {
            // The sign stays on the numerator and the denominator is never negative. A zero
            // numerator yields the denominator, so 0/5 becomes 0/1.
            int gcd = GreatestCommonDivisor(Math.Abs(numerator), denominator);

            if (gcd > 0)
            {
                numerator /= gcd;
                denominator /= gcd;
            }
        }

        /// <summary>
        /// Simplifies a rational and returns a new rational (doesn't modify "r").
        /// </summary>
        public static Rational Simplify(Rational r)
        {
            // A struct argument is already a copy; rebuilding it also runs the sign normalisation
            // again.
            r = new Rational(r.numerator, r.denominator);
            r.Simplify();
            return r;
        }

        /// <summary>
        /// Converts the Rational to a double value.
        /// </summary>
        public double ToDouble()
        {
            // 0/0 gives NaN.
            return (double) numerator / (double) denominator;
        }

        //String conversion
        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Integers print with no slash. A fraction prints as "n/d" when there is no format;
            // with a format it prints as a double, for example "F2" on 1/3 gives "0.33".
            if (numerator == 0)
                return 0.ToString(format, formatProvider);
            else if (denominator == 1)
                return numerator.ToString(format, formatProvider);
            else if (string.IsNullOrEmpty(format))
                return string.Format(formatProvider, "{0}/{1}", numerator, denominator);
            else
                return ToDouble().ToString(format, formatProvider);
        }

        //Boxing
        public override int GetHashCode()
        {
            // Equal values with different terms, such as 1/2 and 2/4, can hash differently even
            // though Equals reports them equal.
            return numerator ^ denominator;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            return this == (Rational)obj;
        }
    }
}
