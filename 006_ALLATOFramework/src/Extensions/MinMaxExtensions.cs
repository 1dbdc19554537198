using System;
using ALLATO.Common;
using ALLATO.Framework.BasicStructures;

namespace ALLATO.Framework.Extensions
{
	public static class MinMaxExtensions
	{
		/// <summary>Maps argValue from [0, 1] onto [Min, Max]; 0 gives Min, 1 gives Max.</summary>
		public static T DeNormalizeFromZeroAndOneBackToMinMax<T>(this MinMax<T> argMinMax, double argValue) where T : struct, IConvertible
		{
			var min = argMinMax.Min.ToDouble(null);
			var max = argMinMax.Max.ToDouble(null);
			return (T)Convert.ChangeType(min + (max - min) * argValue, typeof(T));
		}

		/// <summary>Limits argValue to [argMin, argMax].</summary>
		public static double Clamp(this double argValue, double argMin, double argMax)
		{
			return MathHelper.Clamp(argValue, argMin, argMax);
		}
	}
}
