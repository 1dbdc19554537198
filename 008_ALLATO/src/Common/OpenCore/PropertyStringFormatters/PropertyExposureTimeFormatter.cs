/*
 * Renders an exposure time and prefers the typed orgValue over the parsed string. Special doubles
 * map to labels: negative infinity gives I18N.SHUTTER_TIME_TOGGLE and positive infinity gives
 * I18N.SHUTTER_TIME_BULB, while NaN returns the raw string. Ordinary values go to
 * OpenCore.PrettyPrint_FormatExposureTime.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using System;
    using System.Globalization;
    using ALLATO.Common.OpenCore;
    using ALLATO.Common.Resources;

    /// <summary>
    /// Format with OpenCore.GetStringValueFor
    /// </summary>
    public class PropertyExposureTimeFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            try
            {
                double enValue;
                // When orgValue is null and parsing fails, the raw string is returned.
                if (orgValue != null)
                {
                    // higher precision, but not always available
                    enValue = Convert.ToDouble(orgValue);
                }
                else if (!double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out enValue))
                {
                    return stringValue;
                }
                
                if (double.IsNaN(enValue))
                {
                    return stringValue;
                }

                // The infinity checks run before PrettyPrint_FormatExposureTime, so that call only
                // ever receives finite values.
                if (double.IsNegativeInfinity(enValue))
                {
                    return I18N.SHUTTER_TIME_TOGGLE;
                }

                if (double.IsPositiveInfinity(enValue))
                {
                    return I18N.SHUTTER_TIME_BULB;
                }

                return OpenCore.PrettyPrint_FormatExposureTime(enValue);
            }
            catch
            {
                return stringValue;
            }
        }
    }
}
