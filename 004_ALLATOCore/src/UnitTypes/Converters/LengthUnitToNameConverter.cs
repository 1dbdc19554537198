/*
 * Maps LengthUnits to localized short unit names, either from the enum itself or from a raw int.
 * Both overloads use the same four cases and fall back to an empty string.
 */
using System;
using ALLATO.Core.CopyStand;
using ALLATO.Localization;

namespace ALLATO.Core.UnitTypes.Converters;

using I18N = ALLATO.Localization.I18N;

/// <summary>
/// Convert <see cref="LengthUnits"/> to corresponding name string.
/// </summary>
public class LengthUnitToNameConverter
{
    public static string ToLocalizedString(LengthUnits argUnit)
    {
        // An enum value that none of the cases match, such as one cast from an unknown number,
        // leaves this empty string as the result.
        var name = string.Empty;

        switch (argUnit)
        {
            case LengthUnits.MM:
                name = I18N.COPY_STAND_POSITION_UNIT_MM;
                break;
            case LengthUnits.CM:
                name = I18N.COPY_STAND_POSITION_UNIT_CM;
                break;
            case LengthUnits.METER:
                name = I18N.COPY_STAND_POSITION_UNIT_METER;
                break;
            case LengthUnits.INCH:
                name = I18N.COPY_STAND_POSITION_UNIT_INCH;
                break;
        }

        return name;
    }

    public static string ToLocalizedString(int argUnit)
    {
        var name = string.Empty;

        // The int is checked against the defined LengthUnits members before the cast, so a number
        // with no member returns an empty string without reaching the switch.
        if (Enum.IsDefined(typeof(LengthUnits), argUnit))
        {
            switch ((LengthUnits)argUnit)
            {
                case LengthUnits.MM:
                    name = I18N.COPY_STAND_POSITION_UNIT_MM;
                    break;
                case LengthUnits.CM:
                    name = I18N.COPY_STAND_POSITION_UNIT_CM;
                    break;
                case LengthUnits.METER:
                    name = I18N.COPY_STAND_POSITION_UNIT_METER;
                    break;
                case LengthUnits.INCH:
                    name = I18N.COPY_STAND_POSITION_UNIT_INCH;
                    break;
            }
        }

        return name;
    }
}
