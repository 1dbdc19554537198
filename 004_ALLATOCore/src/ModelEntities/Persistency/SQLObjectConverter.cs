/*
 * Converts raw values read from SQLite columns into typed model values, mapping DBNull to a
 * per-method default: an empty Guid or string, -1 or a given default, false, zero, or null for the
 * nullable variants. Several readers accept text in numeric columns. Dates are stored as seconds
 * after 1970-01-01, so GetNullableDate is built on GetNullableSingle.
 */
using System;
using System.Globalization;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core.ModelEntities.Persistency
{
    public class SQLObjectConverter
    {

        /// <summary>
        /// Epoch that stored dates count seconds from; for example, 86400 becomes 1970-01-02.
        /// </summary>
        private static readonly DateTime s_persistenceBaseDate = new DateTime(1970, 1, 1);
       

        public static Guid GetGuid(object argDbValue)
        {
            if (argDbValue is DBNull)
                return Guid.Empty;

            // Any exception while parsing yields Guid.Empty, so callers cannot tell malformed text
            // from DBNull.
            try
            {
                return ImagePersistency.ParseStringAsGuid(argDbValue.ToString());
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        public static string GetString(object argDbValue)
        {
            if (argDbValue is DBNull)
                return string.Empty;

            try
            {
                return StringCache.GetReference(argDbValue.ToString());
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static long GetInt(object argDbValue, long argDefaultValue = -1)
        {
            if (argDbValue is DBNull)
                return argDefaultValue;
            if (argDbValue is long)
                return (long) argDbValue;
            // The text "--" reads as 0, while DBNull gives argDefaultValue (-1 unless given);
            // other values go through Convert.ToInt64, so "42" and a boxed int 42 both give 42.
            if (argDbValue.ToString() == "--")
                return 0;
            return Convert.ToInt64(argDbValue);
        }

        public static long? GetNullableInt(object argDbValue)
        {
            if (argDbValue is DBNull)
                return null;
            if (argDbValue is Int64)
                return (long)argDbValue;
            return Convert.ToInt64(argDbValue);
        }

        public static bool? GetNullableBool(object argDbValue)
        {
            if (argDbValue is DBNull)
                return null;
            if (argDbValue is Boolean)
            {
                var v = (Boolean)argDbValue;
                return v;
            }
            return Convert.ToBoolean(argDbValue);
        }

        public static bool GetBool(object argDbValue)
        {
            if (argDbValue is DBNull)
                return false;
            if (argDbValue is Boolean)
                return (Boolean)argDbValue;
            // A non-Boolean value counts only when its text is exactly "1" or "0", so a boxed long
            // 1 gives true; anything else throws InvalidCastException.
            if (argDbValue.ToString() == "1")
                return true;
            if (argDbValue.ToString() == "0")
                return false;
            throw new InvalidCastException("Unexpected type in database");
        }

        public static double? GetNullableSingle(object argDbValue)
        {
            if (argDbValue is DBNull)
                return null;
            // Any string reads as 0, whatever its content; other values must be boxed doubles,
            // because the unboxing cast throws InvalidCastException for a boxed float or decimal.
            if (argDbValue is string)
                return 0.0d;
            return (double)argDbValue;
        }
        public static float? GetNullableFloat(object argDbValue)
        {
            if (argDbValue is DBNull)
                return null;
            var s = argDbValue as string;
            // Text is parsed with the invariant culture, so "1.5" gives 1.5 in any locale and
            // unparsable text gives 0; non-strings must be boxed doubles.
            if (s != null) return float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var f) ? (float?)f : (float?)0.0f;
            return (float)(double)argDbValue;
        }
        public static float GetFloat(object argDbValue)
        {
            if (argDbValue is DBNull)
                return 0.0f;
            var s = argDbValue as string;
            if (s != null) return float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var f) ? f : 0.0f;
            return (float)(double)argDbValue;
        }

        public static DateTime? GetNullableDate(object argDbValue)
        {
            var dateInDB = SQLObjectConverter.GetNullableSingle(argDbValue);
            if (dateInDB == null)
                return null;
            // AddSeconds throws when the result falls outside the DateTime range, and the sign of
            // the stored value then picks the clamp: positive values become
            // DateTimeExtensions.MaxSupportedDateTime, all others DateTime.MinValue.
            try
            {
                return s_persistenceBaseDate.AddSeconds(dateInDB.Value);
            }
            catch (ArgumentOutOfRangeException)
            {
                return (dateInDB.Value > 0) ? DateTimeExtensions.MaxSupportedDateTime : DateTime.MinValue;
            }
        }

        public static double? Date2Single(DateTime? argDateTime)
        {
            return argDateTime.ToUnixTime();
        }
    }
}
