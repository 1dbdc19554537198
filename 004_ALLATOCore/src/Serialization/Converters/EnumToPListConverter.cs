using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Serialization.Converters
{
  /// <summary>
  /// Converts Enum values to ints and back, used by the PListSerializable.
  /// </summary>
  /// <seealso cref="System.ComponentModel.TypeConverter" />
  public class EnumToPListConverter : TypeConverter
  {
    /// <summary>
    /// Gets the type of the enum.
    /// </summary>
    /// <value>The type of the enum.</value>
    public Type EnumType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EnumToPListConverter" /> class.
    /// </summary>
    /// <param name="argEnumType">Type of the arg enum.</param>
    public EnumToPListConverter(Type argEnumType)
    {
      EnumType = argEnumType;
    }

    /// <summary>
    /// We only accept ConvertFrom for Strings.
    /// </summary>
    /// <param name="argContext">The arg context.</param>
    /// <param name="argSourceType">Type of the arg source.</param>
    /// <returns>True if ConvertFrom is supported for the type.</returns>
    public override bool CanConvertFrom(ITypeDescriptorContext argContext, Type argSourceType)
    {
      // Only text input is handled; enums are stored as their underlying number in decimal.
      return argSourceType == typeof(string);
    }

    /// <summary>
    /// Converts to from the specified PList enum value.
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

      // Only a decimal integer is accepted; an enum name such as "Auto" fails to parse and yields
      // null. Numbers outside the defined members still produce an enum value.
      if (int.TryParse(s, out var t))
      {
        return Enum.ToObject(EnumType, t);
      }

      return null;
    }

    /// <summary>
    /// Converts to a pList from the enum value.
    /// </summary>
    /// <param name="argContext">The arg context.</param>
    /// <param name="argCulture">The culture.</param>
    /// <param name="argValue">The arg value.</param>
    /// <param name="argDestinationType">Type of the arg destination.</param>
    /// <returns>System.Object.</returns>
    public override object ConvertTo(ITypeDescriptorContext argContext, System.Globalization.CultureInfo argCulture,
      object argValue, Type argDestinationType)
    {
      // A null value goes straight on to Enum.Format rather than to the base converter.
      if (argValue?.GetType().IsEnum == false || argDestinationType != typeof(string))
      {
        return base.ConvertTo(argContext, argCulture, argValue, argDestinationType);
      }

      // The "d" format gives the underlying number, for example a member equal to 2 is written as
      // "2", matching what ConvertFrom parses.
      return Enum.Format(EnumType, argValue, "d");
    }
  }
}
