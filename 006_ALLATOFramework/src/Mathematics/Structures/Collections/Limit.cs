/*
 * Bound of a range that may be open or closed. Infinite bounds are always open, and a plain double
 * converts to a closed bound.
 */
namespace ALLATO.Framework.Mathematics.Structures.Collections;

public struct Limit
{
    public readonly double Value;
    public readonly bool Included;

    public Limit(double argValue, bool argIncluded = true)
    {
        Value    = argValue;
        Included = double.IsInfinity(argValue) is false && argIncluded;
    }

    public static implicit operator Limit(double argValue)
    {
        return new Limit(argValue);
    }
}
