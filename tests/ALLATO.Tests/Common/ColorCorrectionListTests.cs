/*
 * Checks the default basic colour-correction list for six slices, and that each entry equals
 * itself after Serialize then Deserialize.
 */
using System.Linq;
using ALLATO.Common.OpenCore;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class ColorCorrectionListTests
    {
        [Fact]
        public void DefaultSlicesAreMadeAndSurviveTheirTextForm()
        {
            var list = ColorCorrectionList.GetDefaultBasicColorCorrectionList(6);

            Assert.Equal(7, list.Length);
            // The precision argument of 0 rounds both hues to whole numbers before comparing them.
            Assert.Equal(60f, list[1].SrcColor.H, 0);
            Assert.Equal(ColorCorrection.CorrectionType.Basic, list.Last().Type);
            foreach (var correction in list)
            {
                Assert.Equal(correction, ColorCorrection.Deserialize(correction.Serialize()));
            }
        }
    }
}
