/*
 * Checks length conversions: typed unit values converted between metric and imperial, a sum of
 * mixed units, and LengthUnitsConverter converting between named units.
 */
using ALLATO.Core.CopyStand;
using ALLATO.Core.UnitTypes;
using ALLATO.Core.UnitTypes.Converters;
using Xunit;

namespace ALLATO.Tests.Editing;

public class UnitTypesTests
{
    [Fact]
    public void DistancesConvertBetweenMetricAndImperial()
    {
        Assert.Equal(10.0, new Millimeter(254).ToImperial().Value, 4);
        // Value after ToMetric is in metres, as one inch gives 0.0254; the sum below is therefore
        // 0.1 plus 0.0254.
        Assert.Equal(0.0254, new Inch(1).ToMetric().Value, 6);
        // Mixed sums come out in the left operand's system.
        Assert.Equal(0.1254, (new Centimeter(10) + new Inch(1)).Value, 6);

        // 254 mm divided by 25.4 mm per inch gives 10 inches.
        Assert.Equal(10.0, LengthUnitsConverter.ConvertToDifferentMeasurementUnit(254, LengthUnits.MM, LengthUnits.INCH), 6);
        Assert.Equal(2.0, LengthUnitsConverter.ConvertToDifferentMeasurementUnit(5.08, LengthUnits.CM, LengthUnits.INCH), 6);
        Assert.Equal(25.4, LengthUnitsConverter.ConvertToDifferentMeasurementUnit(1, LengthUnits.INCH, LengthUnits.MM), 6);
    }
}
