using System;
using System.ComponentModel;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Serialization.Converters
{
  /// <summary>
  /// Convert a bool to ImageCore `true`/`false` (1/0) and back.
  /// </summary>
  /// <seealso cref="System.ComponentModel.TypeConverter" />
  internal class BoolToPListConverter : TypeConverter
  {
    /// <summary>
    /// We only accept ConvertFrom for Strings.
    /// </summary>
    /// <param name="argContext">The arg context.</param>
    /// <param name="argSourceType">Type of the arg source.</param>
    /// <returns>True if ConvertFrom is supported for the type.</returns>
    public override bool CanConvertFrom(ITypeDescriptorContext argContext, Type argSourceType)
    {
      // Only text input is handled; other source types fall back to the base converter.
      return argSourceType == typeof(string);
    }

    /// <summary>
    /// Converts to from the specified PList bool value.
    /// </summary>
    /// <param name="argContext">The arg context.</param>
    /// <param name="argCulture">The arg culture.</param>
    /// <param name="argValue">The arg value.</param>
    /// <returns>System.Object.</returns>
    public override object ConvertFrom(ITypeDescriptorContext argContext, System.Globalization.CultureInfo argCulture,
      object argValue)
    {
      if (!(argValue is string s))
      {
        return base.ConvertFrom(argContext, argCulture, argValue);
      }

      // "0", "1", "true" and "false" are accepted, the words in any case; anything else, including
      // an empty string, yields null instead of throwing.
      return s switch
      {
        "0" => false,
        _ when s.Equals("false", StringComparison.InvariantCultureIgnoreCase) => false,
        "1" => true,
        _ when s.Equals("true", StringComparison.InvariantCultureIgnoreCase) => true,
        _ => null
      };
    }

    /// <summary>
    /// Converts to a pList from the bool value.
    /// </summary>
    /// <param name="argContext">The arg context.</param>
    /// <param name="argCulture">The arg culture.</param>
    /// <param name="argValue">The arg value.</param>
    /// <param name="argDestinationType">Type of the arg destination.</param>
    /// <returns>System.Object.</returns>
    public override object ConvertTo(ITypeDescriptorContext argContext, System.Globalization.CultureInfo argCulture,
      object argValue, Type argDestinationType)
    {
      if (!(argValue is bool b) || argDestinationType != typeof(string))
      {
        return base.ConvertTo(argContext, argCulture, argValue, argDestinationType);
      }

      // Always writes the numeric form, so files hold 1/0 even though reading also accepts the
      // words.
      return b ? "1" : "0";
    }
  }
}
