/*
 * Builds analytics feature keys for style and Match Look preset application. It reports each key
 * with the number of variants the style was applied to.
 */
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Core.StylesSupport
{
    public static class StyleApplyAnalyticsReporter
    {
        private const string c_pathKey = "Tool|Styles and Presets|Apply";
        private const string c_style = " Style";
        private const string c_smartStyle = " Smart Style";
        private const string c_layeredStyle = " Layered Style";
        private const string c_layeredAndSmartStyle = " Layered + Smart Style";
        private const string c_aiCropPreset = " AI Crop Preset";

        private const string c_matchLookPresetPathKey = "Tool|Styles and Presets|Apply Match Look Preset|";
        private const string c_matchLookPresetBackground = "Background|";
        private const string c_matchLookPresetLayer = "Layer|";
        private const string c_matchLookPresetNormal = "Normal";
        /// <summary>
        /// The {0} slot takes Background| or Layer|, giving for example "Tool|Styles and
        /// Presets|Apply Match Look Preset|Layer|Normal".
        /// </summary>
        private const string c_matchLookPresetNormalTemplate = c_matchLookPresetPathKey + "{0}" + c_matchLookPresetNormal;

        /// <summary>
        /// Categories are tested in priority order: AI crop first, then smart plus layered,
        /// layered, smart, and plain. For example, a smart layered style that is not an AI crop
        /// reports "Tool|Styles and Presets|Apply Layered + Smart Style".
        /// </summary>
        public static void TrackApplyStyle(bool argIsSmartStyle, bool argIsLayeredStyle, bool argIsAICropStyle, int argVariantsToApplyTo)
        {
            var eventSubKey = c_pathKey;

            if (argIsAICropStyle)
            {
                eventSubKey += c_aiCropPreset;
            }
            else if (argIsSmartStyle && argIsLayeredStyle)
            {
                eventSubKey += c_layeredAndSmartStyle;
            }
            else if(argIsLayeredStyle)
            {
                eventSubKey += c_layeredStyle;
            }
            else if (argIsSmartStyle)
            {
                eventSubKey += c_smartStyle;
            }
            else if(!argIsSmartStyle && !argIsLayeredStyle)
            {
                // Reached only when neither the smart nor the layered flag is set, so a plain
                // style gets the " Style" suffix.
                eventSubKey += c_style;
            }

            UserAnalyticsMonitor.TrackFeature(eventSubKey, argVariantsToApplyTo);
        }

        public static void TrackApplyMatchLookStyle(bool argApplyToNewLayer, int argVariantsToApplyTo)
        {
            var eventSubKey = argApplyToNewLayer ? c_matchLookPresetLayer : c_matchLookPresetBackground;
            UserAnalyticsMonitor.TrackFeature(string.Format(c_matchLookPresetNormalTemplate, eventSubKey), argVariantsToApplyTo);
        }
    }
}
