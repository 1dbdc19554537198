/*
 * Parses the string with NumberStyles.Float, which accepts signs, decimals and exponents but not
 * thousands separators, and rounds the value to whole millimetres.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using System.Globalization;

    /// <summary>
    /// Format for OpenCore.GetStringValueFor
    /// </summary>
    public class PropertyFocalLengthFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public string Format(string stringValue, object orgValue)
        {
            float valfl;
            if (float.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out valfl))
            {
                // For example, 35.6 becomes "36 mm"; the invariant culture keeps the output the
                // same under every locale.
                return string.Format(CultureInfo.InvariantCulture, "{0, 0:f0} mm", valfl);
            }

            return stringValue;
        }
    }
}
