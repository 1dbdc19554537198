/*
 * A centimetre distance whose metric form divides by 100, so 250 cm becomes 2.5 m.
 */
namespace ALLATO.Core.UnitTypes;

public class Centimeter(double argValue) : MetricDistance(argValue, new CentimeterUnit())
{
    public override Meter ToMetric() => new(Value / 100.0);
}
