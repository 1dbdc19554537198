namespace ALLATO.Core.UnitTypes;

/// <summary>
/// A value with a unit type.
/// </summary>
public class ValueWithUnit<TValue, TUnit>
{
    /// <summary>
    /// Both values are set once here and are read-only afterwards. Neither argument is checked for
    /// null.
    /// </summary>
    public ValueWithUnit(TValue argValue, TUnit argUnit)
    {
        Value = argValue;
        Unit = argUnit;
    }

    public TValue Value { get; }

    public TUnit Unit { get; }
}
