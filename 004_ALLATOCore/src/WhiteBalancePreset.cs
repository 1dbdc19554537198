/*
 * A named white balance preset with a validity flag that converts to and from a
 * semicolon-separated text form. ToString writes the untranslated name and the three channels with
 * three decimals in invariant culture. For example, name "a" with RGB (1, 0.5, 2) becomes
 * "a;1.000;0.500;2.000". Parse reads that form back and returns null for empty input or any parse
 * error, logging the error. Name is the translated name with its first letter uppercased.
 */
using System;
using System.Globalization;
using ALLATO.Framework.Extensions;
using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    public struct WhiteBalancePreset
    {
        private readonly string m_name;

        private readonly ColorRGB m_whiteBalance;
        /// <summary>
        /// Set only by the constructors; presets made by Parse or the two-argument constructor are
        /// always valid.
        /// </summary>
        public readonly bool IsValid;

        public string UntranslatedName => m_name;

        public ColorRGB WhiteBalance => m_whiteBalance;

        public WhiteBalancePreset(string argName, ColorRGB argWhiteBalance)
            : this(argName, argWhiteBalance, true)
        { }

        public WhiteBalancePreset(string argName, ColorRGB argWhiteBalance, bool argIsValid)
        {
            m_name = argName;
            m_whiteBalance = argWhiteBalance;
            IsValid = argIsValid;
        }

        public static WhiteBalancePreset CreateInvalid()
        {
            var wbp = new WhiteBalancePreset(string.Empty, new ColorRGB(0, 0, 1), false);
            return wbp;
        }

        public string Name => ImageCoreI18N.TranslateWhiteBalance(m_name).UpperFirstChar();

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0};{1:f3};{2:f3};{3:f3}",
                m_name,
                m_whiteBalance.R,
                m_whiteBalance.G,
                m_whiteBalance.B);
        }

        [CanBeNull]  
        public static WhiteBalancePreset? Parse(string argValue)
        {
            if (string.IsNullOrEmpty(argValue))
            {
                return null;
            }
            try
            {
                var tokens = argValue.Split(';');
                var wb = new ColorRGB(
                    float.Parse(tokens[1], CultureInfo.InvariantCulture),
                    float.Parse(tokens[2], CultureInfo.InvariantCulture),
                    float.Parse(tokens[3], CultureInfo.InvariantCulture));
                return new WhiteBalancePreset(tokens[0], wb);
            }
            catch (Exception e)
            {
                var s = "Error: Couldn't parse the whitebalance preset: "
                        + (argValue ?? "null");
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.CorePreset, e, s);
                Log.LogLineAndDebugFail(s);
            }

            return null;
        }
    }
}
