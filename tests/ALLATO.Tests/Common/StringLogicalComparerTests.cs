/*
 * Checks that StringLogicalComparer orders file names by the numeric value of their digit runs,
 * ignoring case, with null first.
 */
using System;
using System.Linq;
using ALLATO.Common;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class StringLogicalComparerTests
    {
        [Fact]
        public void NamesSortByTheValueOfTheirDigitRuns()
        {
            var names = new[] { "img10.jpg", "IMG2.jpg", "img1.jpg", null, "img02b.jpg" };

            var sorted = names.OrderBy(n => n, new StringLogicalComparerAdapter()).ToArray();

            // Trace: 1 < 2 < 10 by value; IMG2 and img02b share the value 2, and IMG2 is expected
            // first.
            Assert.Equal(new[] { null, "img1.jpg", "IMG2.jpg", "img02b.jpg", "img10.jpg" }, sorted);
        }

        private sealed class StringLogicalComparerAdapter : System.Collections.Generic.IComparer<string>
        {
            private readonly StringLogicalComparer m_comparer = new StringLogicalComparer();

            public int Compare(string argX, string argY) => m_comparer.Compare(argX, argY);
        }
    }
}
