namespace ALLATO.Common
{
    using System;

    /// <summary>
    /// Represents a range of values.
    /// </summary>
    public struct Range : IFormattable
    {
        #region Fields

        private float start;
        private float end;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> struct.
        /// </summary>
        /// <param name="start">Start value.</param>
        /// <param name="end">End value.</param>
        public Range(float start, float end)
        {
            this.start = start;
            this.end = end;
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// Represents a range where start equals end.
        /// </summary>
        public static readonly Range Empty = default(Range);

        #endregion

        #region Public Methods

        /// <summary>
        /// Not equals operator.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns><c>True</c> when different otherwise <c>false</c>.</returns>
        public static bool operator !=(Range left, Range right)
        {
            return left.start != right.start || left.end != right.end;
        }

        /// <summary>
        /// Equals operator.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns><c>True</c> when equal otherwise <c>false</c>.</returns>
        public static bool operator ==(Range left, Range right)
        {
            return left.start == right.start && left.end == right.end;
        }

        /// <summary>
        /// Gets a value indicating whether the range is empty.
        /// </summary>
        public bool IsEmpty
        {
            // Exact float comparison. A range whose ends differ only by rounding is not empty.
            get { return this.start == this.end; }
        }

        /// <summary>
        /// Gets the start value.
        /// </summary>
        public float Start
        {
            get { return this.start; }
        }

        /// <summary>
        /// Gets the end value.
        /// </summary>
        public float End
        {
            get { return this.end; }
        }

        /// <summary>
        /// Equals method.
        /// </summary>
        /// <param name="obj">Test object</param>
        /// <returns>Boolean indicating whether test object equals current object.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is Range))
            {
                return false;
            }

            return this == (Range)obj;
        }

        /// <summary>
        /// Return boolean indicating whether value is contained within start and end.
        /// </summary>
        /// <param name="value">Value to test.</param>
        /// <returns>Boolean indicating whether value is contained within start and end.</returns>
        public bool Contains(float value)
        {
            // Both ends are inclusive. If start is greater than end, no value is contained.
            return value >= this.start && value <= this.end;
        }

        /// <summary>
        /// Gets a hash code for the current <see cref="Range"/>
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so (a, b) and (b, a) hash alike. This is still consistent with ==.
            return this.start.GetHashCode() ^ this.end.GetHashCode();
        }

        /// <summary>
        /// Creates a string representation for the current <see cref="Range"/>.
        /// </summary>
        /// <returns>String representation for the current <see cref="Range"/>.</returns>
        public override string ToString()
        {
            return this.ToString(null, null);
        }

        /// <summary>
        /// Creates a string representation for the current <see cref="Range"/> 
        /// using the specified format and format provider.
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <param name="formatProvider">Format provider</param>
        /// <returns>String representation for the current <see cref="Range"/>.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The ends are separated by an en dash. For example, (1, 2) prints as "1 – 2".
            return string.Format(formatProvider, "{0} – {1}", this.start.ToString(format, formatProvider), this.end.ToString(format, formatProvider));
        }

        #endregion
    }
}
