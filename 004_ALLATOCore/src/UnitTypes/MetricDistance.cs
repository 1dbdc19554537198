namespace ALLATO.Core.UnitTypes;

/// <summary>
/// A metric distance value with a unit.
/// </summary>
public abstract class MetricDistance(double argValue, MetricDistanceUnit argUnit)
    : ValuedDistance<MetricDistanceUnit>(argValue, argUnit)
{
    /// <summary>
    /// Goes through metres. For example, Millimeter(254) becomes 0.254 m, times 39.3701, which is
    /// about 10.0 inches.
    /// </summary>
    public sealed override Inch ToImperial() => new(ToMetric().Value * ConversionFactors.MeterToInch);
}
