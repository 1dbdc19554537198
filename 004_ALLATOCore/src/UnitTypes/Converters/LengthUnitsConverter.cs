/*
 * Converts a length between millimetres, centimetres, metres and inches using one direct factor
 * for each pair of units, without passing through a common base unit.
 */
using ALLATO.Core.CopyStand;

namespace ALLATO.Core.UnitTypes.Converters;

/// <summary>
/// Convert a length to a specific measurement unit
/// </summary>
public class LengthUnitsConverter
{
    /// <summary>
    /// Convert values between measurement units
    /// </summary>
    /// <param name="argCurrentValue"> Current value to be converted to </param>
    /// <param name="argCurrentUnits"> Current unit to be converted to </param>
    /// <param name="argToConvertUnits"> Unit to convert to </param>
    /// <returns> Value converted </returns>
    public static double ConvertToDifferentMeasurementUnit(double argCurrentValue,
        LengthUnits argCurrentUnits,
        LengthUnits argToConvertUnits)
    {
        // Zero and same-unit requests return the input at once; for example, 5 cm to cm gives 5
        // without reaching the switch.
        if (argCurrentValue == 0 || argCurrentUnits == argToConvertUnits)
        {
            return argCurrentValue;
        }

        // Each source unit divides or multiplies by a fixed factor. For example, 254 mm to inches
        // gives 254 / 25.4 = 10, and 2 m to inches gives 2 / 0.0254 ≈ 78.74.
        switch (argCurrentUnits)
        {
            case LengthUnits.MM:
            {
                switch (argToConvertUnits)
                {
                    case LengthUnits.METER:
                        return argCurrentValue / 1000;
                    case LengthUnits.CM:
                        return argCurrentValue / 10;
                    case LengthUnits.INCH:
                        return argCurrentValue / 25.4;
                }

                break;
            }
            // A centimetre source uses case guards on the target unit instead of a nested switch;
            // a centimetre source with any other target falls through to the final return.
            case LengthUnits.CM when argToConvertUnits == LengthUnits.METER:
                return argCurrentValue / 100;
            case LengthUnits.CM when argToConvertUnits == LengthUnits.MM:
                return argCurrentValue * 10;
            case LengthUnits.CM when argToConvertUnits == LengthUnits.INCH:
                return argCurrentValue / 2.54;
            case LengthUnits.INCH:
            {
                switch (argToConvertUnits)
                {
                    case LengthUnits.METER:
                        return argCurrentValue * 0.0254;
                    case LengthUnits.CM:
                        return argCurrentValue * 2.54;
                    case LengthUnits.MM:
                        return argCurrentValue * 25.4;
                }

                break;
            }
            case LengthUnits.METER:
            {
                switch (argToConvertUnits)
                {
                    case LengthUnits.MM:
                        return argCurrentValue * 1000;
                    case LengthUnits.CM:
                        return argCurrentValue * 100;
                    case LengthUnits.INCH:
                        return argCurrentValue / 0.0254;
                }

                break;
            }
        }

        // Any pair not handled above, such as a unit outside these four, returns 0, the same
        // result a zero input gives.
        return 0;
    }
}
