/*
 * Empty marker classes that split distance units into a metric and an imperial family; the sealed
 * leaf classes carry no data, only their type.
 */
namespace ALLATO.Core.UnitTypes
{
    public abstract class DistanceUnit {}

    public abstract class MetricDistanceUnit : DistanceUnit {}

    public abstract class ImperialDistanceUnit : DistanceUnit {}

    public sealed class NanometerUnit : MetricDistanceUnit {}

    public sealed class CentimeterUnit : MetricDistanceUnit {}

    public sealed class MillimeterUnit : MetricDistanceUnit {}

    public sealed class DecimeterUnit : MetricDistanceUnit {}

    public sealed class MeterUnit : MetricDistanceUnit {}

    public sealed class InchUnit : ImperialDistanceUnit {}
}
