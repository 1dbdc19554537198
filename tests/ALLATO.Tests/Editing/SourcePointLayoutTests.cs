using System.Drawing;
using ALLATO.Common.ImageCore;
using ALLATO.Core.LocalAdjustments;
using Xunit;

namespace ALLATO.Tests.Editing;

public class SourcePointLayoutTests
{
    [Fact]
    public void AHealSourceIsPlacedATenthOfTheWayTowardTheFarthestCornerOfTheArea()
    {
        // In a 400 x 300 image, a target near the top left takes its source toward the bottom right corner.
        var image = SourcePointLayout.GetCornersAsPointsFromImageDimensions(new Size(400, 300));
        Assert.Equal(4, image.Length);
        var source = SourcePointLayout.CalculateSourcePoint(new PointF(100, 100), image);
        Assert.Equal(130f, source.X, 3);
        Assert.Equal(120f, source.Y, 3);

        // Inside a crop, the crop's corners are the area: a target near its bottom right goes toward its top left.
        var crop = SourcePointLayout.GetCornersAsPointsFromCrop(CropRectangle.FromRectangle(new RectangleF(100, 50, 200, 100)));
        source = SourcePointLayout.CalculateSourcePoint(new PointF(280, 140), crop);
        Assert.Equal(262f, source.X, 3);
        Assert.Equal(131f, source.Y, 3);

        // No area: the origin.
        Assert.Equal(PointF.Empty, SourcePointLayout.CalculateSourcePoint(new PointF(5, 5), new PointF[0]));
    }
}
