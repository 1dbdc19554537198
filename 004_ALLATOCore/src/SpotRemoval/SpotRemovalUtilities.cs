using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using ALLATO.Core.SpotRemoval;
using static ALLATO.Core.SpotRemovalList;

namespace ALLATO.Core.SpotRemoval
{
	/// <summary>
	/// Definitions for Spot Removal adjustment
	/// </summary>
	public static class SpotRemovalDefinitions
	{
		// Minimum Spot Removal Radius
		public const decimal MIN_SPOT_RADIUS = 5M;
		// Maximum Spot Removal Radius
		public const decimal MAX_SPOT_RADIUS = 100M;
	}

	public static class SpotRemovalUtilities
	{
		/// <summary>
		/// Takes a given spot removal radius in rotated canvas coordinates and returns it in rotated raw coordinates.
		/// </summary>
		/// <param name="argRadius">Spot removal radius in canvas coordinates.</param>
		/// <param name="argPoint">Corresponding rotated canvas point.</param>
		/// <param name="argGeometry">The geometry of the canvas corresponding to the point in question.</param>
		/// <param name="argPointIsRawCoordinates">True if the point is already given in raw coordinates.</param>
		/// <returns>The spot removal radius in raw coordinates.</returns>
		public static float SpotRadiusCanvasToRaw(float argRadius, System.Windows.Point argPoint, IGeometryTransformer argGeometry, bool argPointIsRawCoordinates)
		{
			// Solves for the raw radius whose canvas size equals argRadius, because the
			// raw-to-canvas mapping can distort non-uniformly around the point.
			System.Windows.Point point = argPoint;
			if (!argPointIsRawCoordinates)
				point = argGeometry.Canvas2Raw([argPoint]).First();

			float result = argRadius;
			// Three fixed-point steps: each scales the guess by target/actual, e.g. a guess of 10
			// mapping to 20 becomes 5 for a target of 10.
			const int iterations = 3;
			for (int i = 0; i < iterations; ++i)
			{
				float[] computed = SpotRadiusRawToCanvas([result], [point], argGeometry);
				// A computed radius of zero makes this an infinity or NaN.
				result *= argRadius / computed[0];
			}
			return result;
		}

		/// <summary>
		/// Takes a 'diameter' in raw coordinates and converts it to canvas pixels using the center and rotation of the canvas.
		/// </summary>
		/// <param name="argRadii">A 'duplicate' radius (see Spot.Radius) of the spot removal in raw coordinates.</param>
		/// <param name="argPoints">The raw canvas pixel coordinates of the spot.</param>
		/// <param name="argGeometry">The geometry of the canvas corresponding to the point in question.</param>
		/// <returns>The true radius in canvas coordinates.</returns>
		public static float[] SpotRadiusRawToCanvas(float[] argRadii, System.Windows.Point[] argPoints, IGeometryTransformer argGeometry)
		{
			// Four probe points per spot, left, right, top and bottom at the radius, all sent in
			// one batch; Zip stops at the shorter array.
			System.Windows.Point[] canvasCoordinates = argGeometry.Raw2Canvas(argPoints
				.Zip(argRadii, Tuple.Create)
				.Select(t => new[]
				{
					new System.Windows.Point(t.Item1.X - t.Item2, t.Item1.Y),
					new System.Windows.Point(t.Item1.X + t.Item2, t.Item1.Y),
					new System.Windows.Point(t.Item1.X, t.Item1.Y - t.Item2),
					new System.Windows.Point(t.Item1.X, t.Item1.Y + t.Item2)
				})
				.SelectMany(i => i)
				.ToArray());

			List<float> result = [];
			for (int i = 0; i < canvasCoordinates.Length; i += 4)
			{
				// Take half the square root of the bounding box area as the new radius
				System.Windows.Point[] bounds = canvasCoordinates.Skip(i).Take(4).ToArray();
				System.Windows.Point left = bounds[0];
				System.Windows.Point right = bounds[1];
				System.Windows.Point top = bounds[2];
				System.Windows.Point bottom = bounds[3];
				// Geometric mean of width and height, halved: a 10 by 40 box gives sqrt(400)/2 =
				// 10.
				result.Add((float)Math.Sqrt((right - left).Length * (bottom - top).Length) / 2f);
			}
			return result.ToArray();
		}

		public static bool DeleteActiveSpot(ICoreVariant argVariant)
		{
			// Returns false and changes nothing when nothing is selected or the index is stale.
			int spotIndex = argVariant.SelectedSpot;
			ImmutableList<Spot> list = argVariant.SpotRemovalList;

			if (list == null || spotIndex < 0 || spotIndex >= list.Count)
				return false;

			// Update variant's Spot Removal list
			argVariant.SpotRemovalList = (list = list.RemoveAtInNew(spotIndex));

			// Update selectedSpot
			if (spotIndex >= list.Count)
				spotIndex = 0;
			if (list.Count == 0)
				spotIndex = -1;

			argVariant.SelectedSpot = spotIndex;

			return true;
		}
	}
}
