/*
 * Parses the property string with the invariant culture and formats it through
 * OpenCore.PrettyPrint_FormatExposureBias. Unlike PropertyExposureBiasFormatter, it never reads
 * orgValue and appends nothing, and text that does not parse passes through unchanged.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using System.Globalization;

    /// <summary>
    /// Format with OpenCore.GetStringValueFor
    /// </summary>
    public class PropertyExposureCompensationFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            double dValue;
            if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue)) 
            {
                return OpenCore.PrettyPrint_FormatExposureBias(dValue);
            }
            return stringValue;
        }
    }
}
