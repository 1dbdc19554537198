namespace ALLATO.Core.UnitTypes;

/// <summary>
/// A distance in an imperial unit, eg. inches or yards.
/// </summary>
public abstract class ImperialDistance(double argValue, ImperialDistanceUnit argUnit)
    : ValuedDistance<ImperialDistanceUnit>(argValue, argUnit)
{
    /// <summary>
    /// Goes through inches, so every imperial subtype must override ToImperial. For example,
    /// Inch(10) becomes 0.254 m.
    /// </summary>
    public sealed override Meter ToMetric() => new(ToImperial().Value * ConversionFactors.InchToMeter);
}
