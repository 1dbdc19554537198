namespace ALLATO.Core.UnitTypes;

/// <summary>
/// A distance with a value and a unit type, no matter the unit type - can convert to and from imperial and metric system.
/// </summary>
/// <typeparam name="TUnit">The unit type of this distance</typeparam>
public abstract class ValuedDistance<TUnit> : ValueWithUnit<double, TUnit>
    where TUnit : DistanceUnit
{
    /// <summary>
    /// The value is kept in the unit given by argUnit. It is only normalised when ToMetric or
    /// ToImperial is called.
    /// </summary>
    public ValuedDistance(double argValue, TUnit argUnit) : base(argValue, argUnit)
    {
    }

    public abstract Meter ToMetric();
    public abstract Inch ToImperial();

    /// <summary>
    /// Yields the raw value in this distance's own unit, not metres. For example, new Millimeter(5)
    /// converts to 5.0, not 0.005.
    /// </summary>
    public static implicit operator double(ValuedDistance<TUnit> rhs) => rhs.Value;

    /// <summary>
    /// A metric left operand always gives a Meter, whatever unit the right side has. For example,
    /// Millimeter(500) + Inch(10) is 0.5 + 0.254 = Meter(0.754).
    /// </summary>
    public static Meter operator +(MetricDistance a, ValuedDistance<TUnit> b) =>
        new(a.ToMetric().Value + b.ToMetric().Value);

    public static Meter operator -(MetricDistance a, ValuedDistance<TUnit> b) =>
        new(a.ToMetric().Value - b.ToMetric().Value);

    /// <summary>
    /// An imperial left operand always gives an Inch, converting the right side through ToImperial.
    /// </summary>
    public static Inch operator +(ImperialDistance a, ValuedDistance<TUnit> b) =>
        new(a.ToImperial().Value + b.ToImperial().Value);

    public static Inch operator -(ImperialDistance a, ValuedDistance<TUnit> b) =>
        new(a.ToImperial().Value - b.ToImperial().Value);

    protected class ConversionFactors
    {
        public const double InchToMeter = 0.0254;
        public const double MeterToInch = 39.3701;
    }
}
