/*
 * Extension predicates that sort StyleOrigins values into brush, preset and built-in groups by
 * comparing them with specific folder values.
 */
using ALLATO.Core.StylesSupport;

namespace ALLATO.Core.StylesSupport
{
    public static class StyleOriginsExtension
    {
        public static bool IsStyleBrush(this StyleOrigins argStyleOrigins)
        {
            // True for either brush folder, built-in or user, by combining the two single-value
            // checks below.
            return IsBuiltInStyleBrush(argStyleOrigins) || IsUserStyleBrush(argStyleOrigins);
        }

        public static bool IsBuiltInStyleBrush(this StyleOrigins argStyleOrigins)
        {
            return argStyleOrigins == StyleOrigins.BuiltInBrushStyleFolder;
        }

        public static bool IsUserStyleBrush(this StyleOrigins argStyleOrigins)
        {
            return argStyleOrigins == StyleOrigins.UserBrushStyleFolder;
        }

        public static bool IsPreset(this StyleOrigins argStyleOrigins)
        {
            return argStyleOrigins == StyleOrigins.UserPresetFolder || argStyleOrigins == StyleOrigins.BuiltInPresetFolder;
        }

        public static bool IsBuiltInStyleOrPreset(this StyleOrigins argStyleOrigins)
        {
            // Brush style folders are not counted here, not even BuiltInBrushStyleFolder, and
            // neither is UserPresetFolder.
            return argStyleOrigins == StyleOrigins.CHStylesFolder || argStyleOrigins == StyleOrigins.BuiltInStyleFolder
                || argStyleOrigins == StyleOrigins.BuiltInPresetFolder;
        }
    }
}
