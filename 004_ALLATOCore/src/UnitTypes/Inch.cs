/*
 * An inch distance whose imperial form is a new Inch with the same value.
 */
namespace ALLATO.Core.UnitTypes;

public class Inch(double argValue) : ImperialDistance(argValue, new InchUnit())
{
    public override Inch ToImperial() => new(Value);
}
