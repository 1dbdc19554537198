/*
 * Localizes three fixed English sensor labels, "Image area", "Aspect ratio" and "SensorFlex",
 * matched case-insensitively under the current culture. Any other text, including null, is
 * returned unchanged, because string.Equals accepts null.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using System;
    using ALLATO.Common.Resources;

    /// <summary>
    /// Formatter to use with OpenCore.GetStringValueFor
    /// </summary>
    public class PropertyNameSensorFlexFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public string Format(string stringValue, object orgValue)
        {
            // The comparison follows the current culture's casing rules, so which inputs match can
            // depend on the user's culture.
            if (string.Equals(stringValue, "Image area", StringComparison.CurrentCultureIgnoreCase))
            {
                return I18N.IMAGE_AREA;
            }
            if (string.Equals(stringValue, "Aspect ratio", StringComparison.CurrentCultureIgnoreCase))
            {
                return I18N.ASPECT_RATIO;
            }
            if (string.Equals(stringValue, "SensorFlex", StringComparison.CurrentCultureIgnoreCase))
            {
                return I18N.SENSORFLEX;
            }
            
            return stringValue;
        }
    }
}
