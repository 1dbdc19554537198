using ALLATO.Framework.Extensions;
using System;

namespace ALLATO.Framework.BasicStructures;

/// <summary>
/// Duplicate a random to keep a nice API
/// </summary>
public static class RandomExtensions
{
	/// <summary>
	/// Returns a random value between min and max
	/// </summary>
	public static T NextInRange<T>(this Random random, MinMax<T> argMinMax) where T : struct, IConvertible
	{
		// NextDouble is in [0, 1), so Max is reached only through rounding.
		return argMinMax.DeNormalizeFromZeroAndOneBackToMinMax(random.NextDouble());
	}
}
