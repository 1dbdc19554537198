/*
 * Maps each of the four LengthUnits values to its localized long name, for example CM to the
 * centimetres text. Any other value gives an empty string.
 */
using ALLATO.Core.CopyStand;
using ALLATO.Localization;

namespace ALLATO.Core.UnitTypes.Converters;

using I18N = ALLATO.Localization.I18N;

/// <summary>
/// Convert <see cref="LengthUnits"/> to corresponding long name string.
/// </summary>
public class LengthUnitToLongNameConverter
{
    public static string ToLocalizedString(LengthUnits argUnit)
    {
        // Starting empty means a value that no case matches returns an empty string rather than
        // throwing.
        var name = string.Empty;

        switch (argUnit)
        {
            case LengthUnits.MM:
                name = I18N.COPY_STAND_CONFIGURATION_MILLIMETERS;
                break;
            case LengthUnits.CM:
                name = I18N.COPY_STAND_CONFIGURATION_CENTIMETERS;
                break;
            case LengthUnits.METER:
                name = I18N.COPY_STAND_CONFIGURATION_METER;
                break;
            case LengthUnits.INCH:
                name = I18N.COPY_STAND_CONFIGURATION_INCHES;
                break;
        }

        return name;
    }
}
