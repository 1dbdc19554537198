/*
 * Replaces the exact strings "On" and "Off" with localized SensorPlus labels. Matching is
 * case-sensitive, so "on" passes through untranslated, and a null stringValue falls to the default
 * branch and comes back as null.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using ALLATO.Common.Resources;

    /// <summary>
    /// Format for the SensorPlus raw values using OpenCore.GetStringValueFor
    /// </summary>
    public class PropertySensorPlusFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            switch (stringValue) 
            {
                case "On":
                    return I18N.SENSOR_PLUS_ON;
                case "Off":
                    return I18N.SENSOR_PLUS_OFF;
                default:
                    return stringValue;
            }
        }
    }
}
