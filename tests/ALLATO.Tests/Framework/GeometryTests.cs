using System.Windows;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class GeometryTests
    {
        [Fact]
        public void ResizingKeepsTheOppositeCornerAndFlipsPastIt()
        {
            var rect = new Rect(0, 0, 10, 10);

            Assert.Equal(new Rect(2, 3, 8, 7), rect.Resize(ResizeMode.TopLeft, new Point(2, 3)));
            Assert.Equal(new Rect(10, 10, 5, 2), rect.Resize(ResizeMode.TopLeft, new Point(15, 12)));
            Assert.Equal(new Rect(3, 4, 10, 10), rect.Move(new Vector(3, 4)));
        }
    }
}
