/*
 * Converts WPF points to System.Drawing points and measures the distance between points; the
 * integer conversion truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
 */
using System;
using System.Windows;
using DP=System.Drawing;

namespace ALLATO.Common 
{
	public static class PointExtensions {
		public static DP.Point ToDrawingPoint (this Point self) {
			return new DP.Point ((int) self.X, (int) self.Y);
		}
		public static DP.PointF ToDrawingPointF (this Point self) {
			return new DP.PointF ((float) self.X, (float) self.Y);
		}
		/// <summary>
		/// From (0,0) to (3,4) this gives 25, and Distance gives 5.
		/// </summary>
		public static double SquaredDistance (this Point argSelf, Point argOther) {
			Vector vec = argSelf - argOther;
			return Math.Pow(vec.X, 2) + Math.Pow(vec.Y, 2);
		}
		public static double Distance (this Point argSelf, Point argOther) {
			return Math.Sqrt(argSelf.SquaredDistance(argOther));
		}
	}

}
