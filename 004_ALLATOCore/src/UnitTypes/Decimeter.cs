/*
 * A decimetre distance whose metric form divides by 10, so 15 dm becomes 1.5 m.
 */
namespace ALLATO.Core.UnitTypes;

public class Decimeter(double argValue) : MetricDistance(argValue, new DecimeterUnit())
{
    public override Meter ToMetric() => new(Value / 10.0);
}
