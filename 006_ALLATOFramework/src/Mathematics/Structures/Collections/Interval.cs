using System;

namespace ALLATO.Framework.Mathematics.Structures.Collections
{
    /// <summary>
    /// Represents a contiguous interval of values.
    /// </summary>
    public struct Interval
    {
        /// <summary>
        /// UpperLimit always has a value at least as large as LowerLimit's, as ordered by the
        /// constructor.
        /// </summary>
        public readonly Limit UpperLimit;
        public readonly Limit LowerLimit;

        /// <summary>
        /// Creates a new interval from the two given limits.
        /// </summary>
        /// <remarks>
        /// if <paramref name="argLimitA"/> and <paramref name="argLimitB"/> have the same value but are differently included. <br/>
        /// Then upper boundary will be assigned to the included limit.
        /// </remarks>
        /// <param name="argLimitA"></param>
        /// <param name="argLimitB"></param>
        /// <exception cref="ArgumentException"><paramref name="argLimitA"/> and <paramref name="argLimitB"/> have the same value and inclusion.</exception>
        public Interval(Limit argLimitA, Limit argLimitB)
        {
            // Two identical limits would describe one point, or nothing, so they are rejected.
            if(argLimitA.Value == argLimitB.Value && argLimitA.Included == argLimitB.Included)
                throw new ArgumentException("The given limits must be inequal.");

            // With equal values the included limit becomes the lower one; for example 2 included
            // and 2 excluded give [2, 2), which Contains never satisfies for any value.
            if(argLimitA.Value < argLimitB.Value || (argLimitA.Value == argLimitB.Value && argLimitA.Included && !argLimitB.Included))
            {
                LowerLimit = argLimitA;
                UpperLimit = argLimitB;
            }
            else
            {
                // Also taken for equal values when A is excluded and B included, so B becomes the
                // lower limit.
                LowerLimit = argLimitB;
                UpperLimit = argLimitA;
            }
        }

        /// <summary>
        /// Checks whether the given value is contained within this interval.
        /// </summary>
        /// <param name="argValue"></param>
        /// <returns></returns>
        public bool Contains(double argValue)
        {
            // A limit only admits its own value when included; NaN fails both tests and is never
            // contained.
            bool lowerLimitValidated = LowerLimit.Value < argValue ||
                                       (LowerLimit.Value == argValue && LowerLimit.Included);

            bool upperUnderLimitValidated = UpperLimit.Value > argValue ||
                                            (UpperLimit.Value == argValue && UpperLimit.Included);

            return lowerLimitValidated && upperUnderLimitValidated;
        }
        /// <summary>
        /// Returns a string representation of the interval in math notation, for example [-2, 0] or (3.4, 4.5]
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string lowerLimitString = LowerLimit.Included ? "[" : "(";
            string upperLimitString = UpperLimit.Included ? "]" : ")";

            // Values are formatted with the current culture, so the decimal separator may differ
            // from the example in the summary.
            return $"{lowerLimitString}{LowerLimit.Value}, {UpperLimit.Value}{upperLimitString}";
        }
    }
}
