/*
 * A metre distance that converts by factors of 100 and 1000; for example, 1.2 m gives 120 cm and
 * 1200 mm.
 */
namespace ALLATO.Core.UnitTypes;

public class Meter(double argValue) : MetricDistance(argValue, new MeterUnit())
{
    public Centimeter ToCentimeter() => new(Value * 100.0);

    public Millimeter ToMilimeter() => new(Value * 1000.0);

    public override Meter ToMetric() => new(Value);
}
