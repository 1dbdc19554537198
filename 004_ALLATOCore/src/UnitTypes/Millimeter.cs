/*
 * A millimetre distance whose metric form divides by 1000, so 1500 mm becomes 1.5 m.
 */
namespace ALLATO.Core.UnitTypes;

public class Millimeter(double argValue) : MetricDistance(argValue, new MillimeterUnit())
{
    public override Meter ToMetric() => new(Value / 1000.0);
}
