namespace ALLATO.Core.UnitTypes;

/// <summary>
/// A metric distance in nanometers.
/// </summary>
public class Nanometer(double argValue) : MetricDistance(argValue, new NanometerUnit())
{
    /// <summary>
    /// 500,000,000 nm becomes Meter(0.5).
    /// </summary>
    public override Meter ToMetric() => new(Value / 1_000_000_000.0);
}
