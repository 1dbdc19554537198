/*
 * Checks arithmetic, comparison and formatting of Rational, range tests, a crop rectangle edge, an
 * RGB to HSV round trip, linear interpolation and how NumericComparer orders names with numbers.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common;
using ALLATO.Common.ImageCore;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class ValueTypeTests
    {
        [Fact]
        public void RationalsRangesColoursAndNumbersComputeTheirValues()
        {
            // 1/6 + 1/4 = 2/12 + 3/12 = 5/12 once simplified.
            var sum = Rational.Simplify(new Rational(1, 6) + new Rational(1, 4));
            Assert.Equal("5/12", sum.ToString());
            Assert.True(new Rational(1, 3) < new Rational(1, 2));
            Assert.Equal("0.33", new Rational(1, 3).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));

            Assert.True(new Range(-1f, 1f).Contains(0.5f));
            Assert.True(new PropertyRange(new Range(0f, 10f), new Range(2f, 3f)).HasLocalRange());

            var crop = new CropRectangle(50f, 40f, 20f, 10f);
            Assert.Equal(40f, crop.Left);

            var hsv = ColorHelper.RGBtoHSV(new ColorRGB(1f, 0.5f, 0f));
            var rgb = ColorHelper.HSVtoRGB(hsv);
            // Converting back need not give exact floats, so the channels are compared within
            // 0.001.
            Assert.True(CompareHelper.AreEqual(new ColorRGB(1f, 0.5f, 0f), rgb, 0.001f));
            Assert.Equal(0.25f, MathHelper.LinearInterpolate(0f, 1f, 0.25f));

            var names = new List<string> { "a10", "a9", "a100" };
            names.Sort(new NumericComparer());
            // Plain string order would give a10, a100, a9; comparing the digit runs as numbers
            // gives 9 < 10 < 100.
            Assert.Equal(new[] { "a9", "a10", "a100" }, names.ToArray());
        }

        [Fact]
        public void NegativeFractionsSimplifyToLowestTerms()
        {
            // Either sign ends up as a leading minus on the reduced fraction: 12/18 divided by 6
            // is 2/3.
            Assert.Equal("-2/3", Rational.Simplify(new Rational(12, -18)).ToString());
            Assert.Equal("-2/3", Rational.Simplify(new Rational(-12, 18)).ToString());
        }

        [Fact]
        public void NumberedFileNamesSortByTheirNumberThenByTheirExtension()
        {
            var names = new List<string> { "img10.png", "img10.jpg", "img9.jpg" };
            names.Sort(new NumericComparer());
            // Both img10 names tie on the number 10, so the extension decides, jpg before png.
            Assert.Equal(new[] { "img9.jpg", "img10.jpg", "img10.png" }, names.ToArray());
        }
    }
}
