using System;

namespace ALLATO.Framework.BasicStructures;

/// <summary>
/// A simple min/max number range.
/// </summary>
public struct MinMax<T> where T : struct, IConvertible
{
	/// <summary>
	/// The order is not checked; Min may be greater than Max.
	/// </summary>
	public MinMax(T argMin, T argMax)
	{
		Min = argMin;
		Max = argMax;
	}

	public T Min { get; }
	public T Max { get; }
}
