/*
 * Orders strings so that invariant-culture numbers compare by value, and numbers sort before
 * non-empty text but after null or empty strings. All other pairs fall back to invariant-culture
 * string order, and a lazily created single instance is shared.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ALLATO.Core.Utilities
{
    /// <summary>
    /// extended NumericComparer to be able to compare less specific numbers. 0 &lt; 00000001 &lt; 000023.
    /// https://stackoverflow.com/questions/1437145/numeric-vs-alphabetical-sorting-in-net
    /// </summary>
    public class SemiNumericComparer : IComparer<string>
    {
        private static readonly System.Lazy<SemiNumericComparer> s_lazyInstance = new System.Lazy<SemiNumericComparer>(() => new SemiNumericComparer());
        private SemiNumericComparer()
        { }

        /// <summary>
        /// Lazy initialized singleton
        /// </summary>
        public static SemiNumericComparer Instance
        {
            get
            {
                return s_lazyInstance.Value;
            }
        }

        #region IComparer<string> Members

        public int Compare(string argS1, string argS2)
        {
            // The non-short-circuit & runs both parses, so number2 is always assigned. For
            // example, "10" vs "9" gives 1, and "00000001" vs "1" gives 0.
            if (IsNumeric(argS1, out double number1) & IsNumeric(argS2, out double number2))
            {
                if (number1 > number2)
                {
                    return 1;
                }
                if (number1 < number2)
                {
                    return -1;
                }
                if (number1 == number2)
                {
                    return 0;
                }
                // This is reached only when at least one value is NaN; NaN sorts below every
                // number, and two NaNs are equal.
                if (!double.IsNaN(number1) && double.IsNaN(number2))
                {
                    return 1;
                }
                if (double.IsNaN(number1) && !double.IsNaN(number2))
                {
                    return -1;
                }
                if (double.IsNaN(number1) && double.IsNaN(number2))
                {
                    return 0;
                }
            }
            // Exactly one side is numeric here: "5" vs "abc" gives -1, but "5" vs "" gives 1.
            if (IsNumeric(argS1, out double _) && !IsNumeric(argS2, out double _))
            {
                if (!string.IsNullOrEmpty(argS2))
                {
                    return -1;
                }
                return 1;
            }
            else if (!IsNumeric(argS1, out var _) && IsNumeric(argS2, out var _))
            {
                return !string.IsNullOrEmpty(argS1) ? 1 : -1;
            }
            return string.Compare(argS1, argS2, System.StringComparison.InvariantCulture);
        }

        public static bool IsNumeric(string argValue, out double argResult)
        {
            // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
            // whitespace, but no thousands separators, so "1,000" counts as text.
            return double.TryParse(argValue, NumberStyles.Float, CultureInfo.InvariantCulture, out argResult);
        }
        #endregion
    }
}
