/*
 * Checks that a percentage guide counts from its anchor edge: across x 100 to 300, 25 percent of
 * the 200 width gives 150 from the left and 250 from the right.
 */
using System.Drawing;
using ALLATO.Core.Guides;
using Xunit;

namespace ALLATO.Tests.Editing;

public class GuideCalculatorTests
{
    [Fact]
    public void PercentageGuideLandsBetweenTheEdgesItIsMeasuredFrom()
    {
        var calculator = new GuideCalculator(null, null, false);
        var target = new Rectangle(100, 0, 200, 50);

        Assert.Equal(150f, calculator.GetTargetCoordinate(new GuideData(GuideUnit.Percentage, GuideAnchor.Left) { Coordinate = 25f }, target));
        Assert.Equal(250f, calculator.GetTargetCoordinate(new GuideData(GuideUnit.Percentage, GuideAnchor.Right) { Coordinate = 25f }, target));
    }
}
