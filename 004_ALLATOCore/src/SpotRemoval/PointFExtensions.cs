/*
 * Adds a PointF extension returning the straight-line distance, computed in double precision and
 * narrowed to float.
 */
using System;
using System.Drawing;

namespace ALLATO.Core.SpotRemoval {
    public static class PointFExtensions {
        /// <summary>
        /// Computes Euclidean distance.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static float DistanceTo(this PointF self, PointF point) {
            // Example: (0,0) to (3,4) gives sqrt(9+16) = 5.
            return (float)Math.Sqrt(Math.Pow(point.Y - self.Y, 2) + Math.Pow(point.X - self.X, 2));
        }
    }
}
