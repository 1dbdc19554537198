/*
 * Checks rectangle resizing, moving and centred reduction, and the circle helpers for angles,
 * points and containment.
 */
using System.Windows;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Mathematics;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class GeometryTests
    {
        [Fact]
        public void ResizingKeepsTheOppositeCornerAndFlipsPastIt()
        {
            var rect = new Rect(0, 0, 10, 10);

            // Dragging the top-left corner to (2, 3) keeps the bottom-right at (10, 10): width 10
            // − 2 = 8, height 10 − 3 = 7.
            Assert.Equal(new Rect(2, 3, 8, 7), rect.Resize(ResizeMode.TopLeft, new Point(2, 3)));
            Assert.Equal(new Rect(10, 10, 5, 2), rect.Resize(ResizeMode.TopLeft, new Point(15, 12)));
            Assert.Equal(new Rect(3, 4, 10, 10), rect.Move(new Vector(3, 4)));
        }

        [Fact]
        public void AReducedRectangleStaysCentredInItsSource()
        {
            var reduced = ALLATO.Framework.Drawing.RectangleExtensions.ReduceTo(new System.Drawing.Rectangle(100, 200, 100, 50), 0.8f);

            // 80% of 100 by 50 is 80 by 40; the 20 and 10 left over are split evenly, moving the
            // corner by 10 and 5.
            Assert.Equal(new System.Drawing.Rectangle(110, 205, 80, 40), reduced);
        }

        [Fact]
        public void AngleDistancesWrapThroughTheCircleAndPointsLieOnIt()
        {
            // From 300 to 30 is 90 degrees one way round and 270 the other; the flag picks the
            // way, and 390 counts as 30.
            Assert.Equal(90, CircleMath.DistanceBetweenAngles(new AngleInDegrees(300), new AngleInDegrees(30), true).Value, 6);
            Assert.Equal(270, CircleMath.DistanceBetweenAngles(new AngleInDegrees(300), new AngleInDegrees(390), false).Value, 6);

            Point top = CircleMath.GetPointOnCircleFromAngle(100, new AngleInDegrees(90));
            Assert.Equal(50, top.X, 4);
            Assert.Equal(0, top.Y, 4);

            Assert.True(CircleMath.IsCircleInsideCircle(new Point(0, 0), 10, new Point(3, 4), 4));
            // The centres are 5 apart; 5 + 4 = 9 fits within radius 10, but 5 + 5 = 10 only
            // touches the edge and does not count.
            Assert.False(CircleMath.IsCircleInsideCircle(new Point(0, 0), 10, new Point(3, 4), 5));
        }
    }
}
