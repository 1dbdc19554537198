/*
 * Lets TypeConverter-based code read and write MultiColor values as text of the form
 * "r:0.5;g:0.2;b:1;a:1.000000". The ConvertFrom and ConvertTo overrides call two static methods
 * that do the parsing and printing; any other source or destination type goes to the base
 * TypeConverter.
 */
using System.ComponentModel;
using System.Globalization;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Common.OpenCore
{
    public class MultiColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext argContext, System.Type argSourceType)
        {
            return argSourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext argContext, CultureInfo argCulture, object argValue)
        {
            return argValue is string ? ParseStringToMultiColor((string)argValue) : base.ConvertFrom(argContext, argCulture, argValue);
        }

        public override object ConvertTo(ITypeDescriptorContext argContext, CultureInfo argCulture, object argValue, System.Type argDestinationType)
        {
            var data = argValue as MultiColor;
            if (data == null || argDestinationType != typeof(string))
            {
                return base.ConvertTo(argContext, argCulture, argValue, argDestinationType);
            }
            return MultiColorToString(data);
        }

        /// <summary>
        /// Parts are split on ';' and then ':'. Only a part with exactly one colon and an
        /// invariant-culture number counts; keys match case-sensitively, unknown keys such as "a"
        /// are ignored, and a repeated key keeps its last value. Empty or whitespace text gives
        /// null, while text lacking any of r, g or b throws ArgumentException.
        /// </summary>
        public static MultiColor ParseStringToMultiColor(string argString, MultiColor.IHsvColorConverter argColorConverter = null)
        {
            if (string.IsNullOrWhiteSpace(argString))
            {
                return null;
            }

            float r = 0, g = 0, b = 0;
            bool foundR = false, foundG = false, foundB = false;

            foreach (var part in argString.Split(';').NoNulls())
            {
                string[] cfg = part.Split(':');
                float val;
                if (cfg.Length == 2 && float.TryParse(cfg[1], NumberStyles.Any, CultureInfo.InvariantCulture, out val))
                {
                    switch (cfg[0])
                    {
                        case "r":
                            r = val;
                            foundR = true;
                            break;
                        case "g":
                            g = val;
                            foundG = true;
                            break;
                        case "b":
                            b = val;
                            foundB = true;
                            break;
                    }

                }
            }
            if (foundR && foundG && foundB)
            {
                return MultiColor.FromNormalizedRGB(r, g, b, argColorConverter);
            }
            throw new System.ArgumentException("Could not parse color in string");
        }

        /// <summary>
        /// Channels are divided by 255, so R=255 prints "1" and G=51 prints "0.2". Alpha is always
        /// written as 1.000000 and is ignored when parsed back.
        /// </summary>
        public static string MultiColorToString([NotNull]MultiColor argColor)
        {
            return "r:" + (argColor.R / 255f).ToString(CultureInfo.InvariantCulture) +
                   ";g:" + (argColor.G / 255f).ToString(CultureInfo.InvariantCulture) +
                   ";b:" + (argColor.B / 255f).ToString(CultureInfo.InvariantCulture) +
                   ";a:1.000000";
        }

    }
}
