/*
 * Turns photo metadata property values into display text through two kinds of formatters: string
 * formatters take raw text and object formatters take the boxed value. The aperture, exposure
 * compensation and exposure time string formatters parse the text as an invariant-culture double,
 * pass it to the same code as the matching object formatter, and fall back to the original text
 * when parsing fails. The enum-based pair wraps a translating Func<int, string>, and the metering,
 * white balance, flash, exposure program, exposure mode and drive mode classes just plug an
 * ImageCoreI18N translator into it. Each object formatter returns null for a value type it does
 * not handle.
 */
using System;
using System.Globalization;
using GARTARO.ResharperAnnotations;
using ALLATO.Common.ImageCore;
using ImgCore;
using ALLATO.Common.Resources;

namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    public class PropertyApertureStringFormatter : IPropertyStringFormatter
    {
        /// <summary>
        /// NumberStyles.Any lets the comma act as a thousands separator under the invariant
        /// culture, so "1,8" parses as 18 rather than 1.8.
        /// </summary>
        public virtual string Format([NotNull] string argStringValue)
        {
            if (double.TryParse(argStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var aperture))
            {
                return PropertyApertureObjectFormatter.FormatValue(aperture);
            }

            return argStringValue;
        }
    }

    public class PropertyApertureObjectFormatter : IPropertyObjectFormatter
    {
        public virtual string Format(object argOrgValue)
        {
            switch (argOrgValue)
            {
                case float floatValue:
                    return FormatValue(floatValue);
                case double doubleValue:
                    return FormatValue(doubleValue);
            }

            return null;
        }

        /// <summary>
        /// A null or empty pretty-printed value gives null; text starting with '-' is returned
        /// without the aperture pattern, and anything else is placed into the localized
        /// APERTURE_FORMAT pattern.
        /// </summary>
        public static string FormatValue(double argValue)
        {
            string valueString = OpenCore.PrettyPrint_FormatFNumber(argValue, false);
            if (!string.IsNullOrEmpty(valueString) && valueString.Length > 0)
            {
                if (valueString[0] != '-')
                {
                    return string.Format(I18N.APERTURE_FORMAT, valueString);
                }

                return valueString;
            }

            return null;
        }
    }

    public class PropertyBooleanStringFormatter : IPropertyStringFormatter
    {
        private string falseString;
        private string trueString;

        public PropertyBooleanStringFormatter(string falseString, string trueString)
        {
            this.falseString = falseString;
            this.trueString = trueString;
        }

        /// <summary>
        /// Matching ignores case, so "TRUE" and "True" both map to trueString; any other text is
        /// returned unchanged, and a null argument throws on ToLowerInvariant.
        /// </summary>
        public virtual string Format(string stringValue)
        {
            switch (stringValue.ToLowerInvariant())
            {
                case "false":
                    return falseString;
                case "true":
                    return trueString;
                default:
                    return stringValue;
            }
        }
    }

    public class PropertyDateTimeObjectFormatter : IPropertyObjectFormatter
    {
        /// <summary>
        /// The pattern is rebuilt from the current culture on each call, e.g. en-US gives "M/d/yyyy
        /// h:mm:ss tt"; any value other than DateTime, DateTimeOffset included, gives null.
        /// </summary>
        public virtual string Format(object argOrgValue)
        {
            string formatterPattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
            switch (argOrgValue)
            {
                case DateTime dateTimeValue:
                    return dateTimeValue.ToString(formatterPattern);
            }
            return null;
        }
    }

    public class PropertyEnumBasedObjectFormatter : IPropertyObjectFormatter
    {
        [NotNull]
        private readonly Func<int, string> m_translate;

        public PropertyEnumBasedObjectFormatter([NotNull] Func<int, string> argTranslate)
        {
            m_translate = argTranslate;
        }

        /// <summary>
        /// Ints pass straight to the translator. An enum is unboxed to int, which works only for
        /// enums whose underlying type is int and throws InvalidCastException otherwise, e.g. for a
        /// byte-based enum.
        /// </summary>
        public string Format(object argOrgValue)
        {
            switch (argOrgValue)
            {
                case int intValue:
                    return m_translate.Invoke(intValue);
                case Enum enumValue:
                    return m_translate.Invoke((int)(object)enumValue);
            }
            return null;
        }
    }

    public class PropertyEnumBasedStringFormatter : IPropertyStringFormatter
    {
        [NotNull]
        private readonly Func<int, string> m_translate;
        public PropertyEnumBasedStringFormatter([NotNull] Func<int, string> argTranslate)
        {
            m_translate = argTranslate;
        }

        /// <summary>
        /// Null or empty text gives null. Otherwise int.Parse with the current culture is used, so
        /// text such as "2.5" throws FormatException instead of falling back as the numeric string
        /// formatters do.
        /// </summary>
        public string Format(string argStringValue)
        {
            return string.IsNullOrEmpty(argStringValue) ? null : m_translate.Invoke(int.Parse(argStringValue));
        }
    }
    
    public class PropertyMultiShotSequenceInfoFormatter : IPropertyObjectFormatter
    {
        public PropertyMultiShotSequenceInfoFormatter([NotNull]string argMultiShotType)
        {
            MultiShotType = argMultiShotType;
        }

        private string MultiShotType { get; }

        /// <summary>
        /// Non-string values give null, a string that translates to nothing gives an empty string,
        /// and the VALUE_METADATA_NONE_FULL text is returned as is.
        /// </summary>
        public string Format(object argOrgValue)
        {
            if (!(argOrgValue is string)) return null;
            
            var translatedVal = ImageCoreI18N.Translate((string) argOrgValue);

            if (string.IsNullOrEmpty(translatedVal))
                return string.Empty;
            
            if (translatedVal == ImageCoreI18NResources.VALUE_METADATA_NONE_FULL)
                return translatedVal;

            // For example, "Bracketing (3 shots)" with type "HDR" becomes "Bracketing (HDR)"; only
            // the first '(' and the first ')' after it are used.
            var bracketStartIdx = translatedVal.IndexOf("(", StringComparison.InvariantCultureIgnoreCase);
            var bracketEndIdx = bracketStartIdx == -1 ? -1 : translatedVal.IndexOf(")", bracketStartIdx, StringComparison.InvariantCultureIgnoreCase);

            //check if brackets exist and first bracket is before second one
            if (bracketStartIdx != -1 && bracketEndIdx != -1 && bracketEndIdx < translatedVal.Length && bracketEndIdx - bracketStartIdx > 0)
            {
                // An empty pair "()" yields empty content, so the translated text is returned
                // unchanged.
                var sequenceInfo = translatedVal.Substring(bracketStartIdx + 1, bracketEndIdx - bracketStartIdx - 1);
                if (!string.IsNullOrEmpty(sequenceInfo))
                {
                    // Replace swaps every occurrence of the bracket content, including any copy of
                    // it outside the brackets.
                    return translatedVal.Replace(sequenceInfo, MultiShotType);
                }
            }

            return translatedVal;
        }
    }

    public class PropertyMeteringModeObjectFormatter : IPropertyObjectFormatter
    {
        /// <summary>
        /// Casting an int to the ImageCore enum always succeeds, so any int, even one with no named
        /// member, reaches TranslateMeteringModeEnumValue.
        /// </summary>
        [NotNull]
        private readonly PropertyEnumBasedObjectFormatter m_formatter = new PropertyEnumBasedObjectFormatter(
            iVal => ImageCoreI18N.TranslateMeteringModeEnumValue((IC_POMDMeteringMode_t) iVal));

        public string Format(object argOrgValue)
        {
            return m_formatter.Format(argOrgValue);
        }
    }

    public class PropertyWhiteBalanceObjectFormatter : IPropertyObjectFormatter
    {
        /// <summary>
        /// Same delegation as the metering formatter, using the white balance translator.
        /// </summary>
        [NotNull]
        private readonly PropertyEnumBasedObjectFormatter m_formatter = new PropertyEnumBasedObjectFormatter(
            iVal => ImageCoreI18N.TranslateWhiteBalanceEnumValue((IC_POMDWhiteBalance_t) iVal));

        public string Format(object argOrgValue)
        {
            return m_formatter.Format(argOrgValue);
        }
    }

    /// <summary>
    /// A focal length given as a float or double, rounded to whole millimetres like
    /// PropertyFocalLengthFormatter, e.g. 35.6 gives "36 mm"; any other type gives null.
    /// </summary>
    public class PropertyFocalLengthObjectFormatter : IPropertyObjectFormatter
    {
        public string Format(object argOrgValue)
        {
            switch (argOrgValue)
            {
                case float floatValue:
                    // The alignment of 0 adds no padding; only the f0 format shapes the number.
                    return string.Format(CultureInfo.InvariantCulture, "{0, 0:f0} mm", floatValue);
                case double doubleValue:
                    return string.Format(CultureInfo.InvariantCulture, "{0, 0:f0} mm", doubleValue);
            }

            return null;
        }
    }

    public class PropertyMeteringModeStringFormatter : IPropertyStringFormatter
    {
        /// <summary>
        /// Delegates to the enum-based string formatter, so its parsing rules and exceptions apply
        /// here.
        /// </summary>
        [NotNull]
        private readonly PropertyEnumBasedStringFormatter m_formatter =
            new PropertyEnumBasedStringFormatter(iVal => ImageCoreI18N.TranslateMeteringModeEnumValue((IC_POMDMeteringMode_t) iVal));

        public string Format(string argStringValue)
        {
            return m_formatter.Format(argStringValue);
        }
    }

    public class PropertyFlashModeObjectFormatter : IPropertyObjectFormatter
    {
        /// <summary>
        /// Flash values follow the same int-or-enum rule as the other enum-based object formatters.
        /// </summary>
        [NotNull]
        private readonly PropertyEnumBasedObjectFormatter m_formatter = new PropertyEnumBasedObjectFormatter(
            iVal => ImageCoreI18N.TranslateFlashModeEnumValue((IC_POMDFlash_t) iVal));

        public string Format(object argOrgValue)
        {
            return m_formatter.Format(argOrgValue);
        }
    }

    public class PropertyFlashModeStringFormatter : IPropertyStringFormatter
    {
        [NotNull]
        private readonly PropertyEnumBasedStringFormatter m_formatter = new PropertyEnumBasedStringFormatter(
            iVal => ImageCoreI18N.TranslateFlashModeEnumValue((IC_POMDFlash_t) iVal));

        public string Format(string argStringValue)
        {
            return m_formatter.Format(argStringValue);
        }
    }

    public class PropertyExposureProgramObjectFormatter : IPropertyObjectFormatter
    {
        [NotNull]
        private readonly PropertyEnumBasedObjectFormatter m_formatter =
            new PropertyEnumBasedObjectFormatter(iVal =>
                ImageCoreI18N.TranslateExposureProgramEnumValue((IC_POMDExposureProgram_t) iVal));

        public string Format(object argOrgValue)
        {
            return m_formatter.Format(argOrgValue);
        }
    }

    public class PropertyExposureProgramStringFormatter : IPropertyStringFormatter
    {
        /// <summary>
        /// Same parsing rules as the other enum-based string wrappers, with the exposure program
        /// translator.
        /// </summary>
        [NotNull]
        private readonly PropertyEnumBasedStringFormatter m_formatter = new PropertyEnumBasedStringFormatter(
            iVal => ImageCoreI18N.TranslateExposureProgramEnumValue((IC_POMDExposureProgram_t) iVal));

        public string Format(string argStringValue)
        {
            return m_formatter.Format(argStringValue);
        }
    }

    public class PropertyExposureModeObjectFormatter : IPropertyObjectFormatter
    {
        [NotNull]
        private readonly PropertyEnumBasedObjectFormatter m_formatter = new PropertyEnumBasedObjectFormatter(
            iVal => ImageCoreI18N.TranslateExposureModeEnumValue((IC_POMDExposureMode_t) iVal));

        public string Format(object argOrgValue)
        {
            return m_formatter.Format(argOrgValue);
        }
    }

    public class PropertyExposureModeStringFormatter : IPropertyStringFormatter
    {
        [NotNull]
        private readonly PropertyEnumBasedStringFormatter m_formatter =
            new PropertyEnumBasedStringFormatter(iVal =>
                ImageCoreI18N.TranslateExposureModeEnumValue((IC_POMDExposureMode_t) iVal));

        public string Format(string argStringValue)
        {
            return m_formatter.Format(argStringValue);
        }
    }

    public class PropertyExposureCompensationStringFormatter : IPropertyStringFormatter
    {
        /// <summary>
        /// Parsed values go to PrettyPrint_FormatExposureBias; text that does not parse, e.g.
        /// "n/a", is returned unchanged.
        /// </summary>
        public virtual string Format([NotNull] string argStringValue)
        {
            if (double.TryParse(argStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var exposureCompensation))
            {
                return OpenCore.PrettyPrint_FormatExposureBias(exposureCompensation);
            }

            return argStringValue;
        }
    }

    public class PropertyExposureCompensationObjectFormatter : IPropertyObjectFormatter
    {
        /// <summary>
        /// Uses the same printer as the string formatter; only float and double are handled, and
        /// anything else gives null.
        /// </summary>
        public virtual string Format(object argOrgValue)
        {
            switch (argOrgValue)
            {
                case float floatValue:
                    return OpenCore.PrettyPrint_FormatExposureBias(floatValue);
                case double doubleValue:
                    return OpenCore.PrettyPrint_FormatExposureBias(doubleValue);
            }

            return null;
        }
    }

    public class PropertyExposureTimeStringFormatter : IPropertyStringFormatter
    {
        /// <summary>
        /// Invariant parsing accepts "Infinity", "-Infinity" and "NaN", so those strings reach the
        /// bulb text, the toggle text and null in FormatValue.
        /// </summary>
        public string Format(string argStringValue)
        {
            if (double.TryParse(argStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var shutterTime))
            {
                return PropertyExposureTimeObjectFormatter.FormatValue(shutterTime);
            }

            return argStringValue;
        }
    }

    public class PropertyExposureTimeObjectFormatter : IPropertyObjectFormatter
    {
        public virtual string Format(object argOrgValue)
        {
            switch (argOrgValue)
            {
                case float floatValue:
                    return FormatValue(floatValue);
                case double doubleValue:
                    return FormatValue(doubleValue);
            }
            return null;
        }

        /// <summary>
        /// Infinities act as markers: negative infinity shows the toggle text and positive infinity
        /// the bulb text. NaN gives null, and every finite value goes to
        /// PrettyPrint_FormatExposureTime.
        /// </summary>
        public static string FormatValue(double argValue)
        {
            if (double.IsNaN(argValue))
            {
                return null;
            }

            if (double.IsNegativeInfinity(argValue))
            {
                return I18N.SHUTTER_TIME_TOGGLE;
            }

            if (double.IsPositiveInfinity(argValue))
            {
                return I18N.SHUTTER_TIME_BULB;
            }

            return OpenCore.PrettyPrint_FormatExposureTime(argValue);
        }
    }

    public class PropertyDriveModeObjectFormatter : IPropertyObjectFormatter
    {
        [NotNull]
        private readonly PropertyEnumBasedObjectFormatter m_formatter = new PropertyEnumBasedObjectFormatter(
            iVal => ImageCoreI18N.TranslateDriveModeEnumValue((IC_POMDDriveMode_t) iVal));

        public string Format(object argOrgValue)
        {
            return m_formatter.Format(argOrgValue);
        }
    }

    public class PropertyDriveModeStringFormatter : IPropertyStringFormatter
    {
        /// <summary>
        /// Drive mode text uses the same integer parsing and exceptions as the other enum-based
        /// string wrappers.
        /// </summary>
        [NotNull]
        private readonly PropertyEnumBasedStringFormatter m_formatter = new PropertyEnumBasedStringFormatter(
            iVal => ImageCoreI18N.TranslateDriveModeEnumValue((IC_POMDDriveMode_t) iVal));

        public string Format(string argStringValue)
        {
            return m_formatter.Format(argStringValue);
        }
    }
}
