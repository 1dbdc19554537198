/*
 * Adds a RectangleF extension returning its midpoint.
 */
using System.Drawing;

namespace ALLATO.Core.SpotRemoval {
   public static class RectangleFExtensions {
        public static PointF Center(this RectangleF self) {
            // Example: X=2 and Width=6 give a center x of 5.
            return new PointF(self.X + self.Width/2, self.Y + self.Height/2);
        }
    }
}
