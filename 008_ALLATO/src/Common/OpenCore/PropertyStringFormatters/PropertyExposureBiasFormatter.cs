/*
 * Renders an exposure bias through OpenCore.PrettyPrint_FormatExposureBias and appends a suffix
 * that is fixed at construction. The number comes from orgValue unless orgValue is null or the
 * constructor flag asks for the string instead. Every failure, exceptions included, returns the
 * input string unchanged.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using System;
    using System.Globalization;
    using ALLATO.Common.OpenCore;

    /// <summary>
    /// Formatter for exposure bias to be used with OpenCore.GetStringValueFor
    /// </summary>
    public class PropertyExposureBiasFormatter : IPropertyFormatter
    {
        private readonly string mStringToAppend;
        /// <summary>
        /// When true, orgValue is ignored even if present, and only stringValue is parsed.
        /// </summary>
        private readonly bool mJustUseStringValueFromCaptureCore;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="justUseStringValueFromCaptureCore"></param>
        public PropertyExposureBiasFormatter(bool justUseStringValueFromCaptureCore, string stringToAppend = "")
        {
            this.mJustUseStringValueFromCaptureCore = justUseStringValueFromCaptureCore;
            this.mStringToAppend = stringToAppend;
        }

        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            try
            {
                double enValue;
                if (orgValue != null && !mJustUseStringValueFromCaptureCore)
                {
                    // higher precision, but not always available
                    enValue = Convert.ToDouble(orgValue);
                }
                else if (!double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out enValue))
                {
                    return stringValue;
                }

                // NaN and both infinities are not formatted; they come back as the raw string.
                if (double.IsNaN(enValue) || double.IsNegativeInfinity(enValue) || double.IsPositiveInfinity(enValue))
                {
                    return stringValue;
                }

                // The suffix is added only on this path, so fallback results never carry it; with
                // the default empty suffix nothing is appended.
                return OpenCore.PrettyPrint_FormatExposureBias(enValue) + mStringToAppend;
            }
            catch
            {
                return stringValue;
            }
        }
    }
}
