using System;
using System.Globalization;

namespace ALLATO.Common
{
    public static class CompareHelper
    {

        /// <summary>
        /// The tolerance is inclusive: 1.0 and 1.25 with delta 0.25 count as equal.
        /// </summary>
        public static bool AreEqual(float f1, float f2, float delta)
        {
            return Math.Abs(f1 - f2) <= delta;
        }

        public static bool AreEqual(ColorRGB c1, ColorRGB c2, float delta)
        {
            return AreEqual(c1.R, c2.R, delta) &&
                   AreEqual(c1.G, c2.G, delta) &&
                   AreEqual(c1.B, c2.B, delta);
        }

        /// <summary>
        /// Walks both strings until a position where both have a digit, then compares the numbers that
        /// start there, so "item9" sorts before "item10". Null or empty sorts first, and equal
        /// strings, including two nulls, return 0.
        /// </summary>
        public static int NumericCompare(string a, string b)
        {
            if (a == b)
            {
                return 0;
            }
            if (string.IsNullOrEmpty(a))
            {
                return -1;
            }
            if (string.IsNullOrEmpty(b))
            {
                return 1;
            }
            int numberIndex = -1;
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                char ca = a[i];
                char cb = b[i];
                bool digitA = char.IsDigit(ca);
                bool digitB = char.IsDigit(cb);
                if (digitA && digitB)
                {
                    numberIndex = i;
                    break;
                }
                if (ca != cb)
                {
                    // A differing non-digit character decides the order by ordinal character
                    // value.
                    return ca.CompareTo(cb);
                }
            }
            if (numberIndex == -1)
            {
                // With no shared digit position, this falls back to culture-sensitive string
                // comparison.
                return a.CompareTo(b);
            }
            try
            {
                float fa = Parse(a, numberIndex);
                float fb = Parse(b, numberIndex);
                int result = fa.CompareTo(fb);
                return result != 0 ? result : a.CompareTo(b);
            }
            catch (OverflowException)
            {
                return 0;
            }
        }

        private static float Parse(string s, int index)
        {
            // Only the leading number of the tail is parsed. For example, the tail "1.2a" compares
            // as 1.2.
            int end = index;
            bool point = false;
            while (end < s.Length && (char.IsDigit(s[end]) || (s[end] == '.' && !point)))
            {
                point |= s[end] == '.';
                end++;
            }
            float.TryParse(s.Substring(index, end - index),
                           NumberStyles.Any,
                           CultureInfo.InvariantCulture,
                           out float fa);
            return fa;
        }
    }
}
