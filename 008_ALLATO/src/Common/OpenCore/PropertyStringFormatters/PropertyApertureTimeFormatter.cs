/*
 * Turns a numeric property string into a localized aperture label. The text is parsed with the
 * invariant culture, passed to OpenCore.PrettyPrint_FormatFNumber, and wrapped in the
 * I18N.APERTURE_FORMAT template. Any step that yields nothing usable hands the input back
 * unchanged.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using System.Globalization;
    using ALLATO.Common.Resources;

    /// <summary>
    /// Formatter to use with OpenCore.GetStringValueFor
    /// </summary>
    public class PropertyApertureTimeFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            double fValue;
            if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out fValue)) 
            {
                string strValue = OpenCore.PrettyPrint_FormatFNumber(fValue, false);
                if (!string.IsNullOrEmpty(strValue) && strValue.Length > 0) 
                {
                    // A result that starts with '-' skips the template and is returned exactly as
                    // PrettyPrint_FormatFNumber produced it.
                    if (strValue[0] != '-') 
                    {
                        return string.Format(I18N.APERTURE_FORMAT, strValue);
                    }
                    return strValue;
                }
                return stringValue;
            }
            return stringValue;
        }
    }
}
