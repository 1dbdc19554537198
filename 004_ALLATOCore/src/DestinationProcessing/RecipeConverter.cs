/*
 * Type converter that parses recipe text into destination processing settings and writes such
 * settings back to recipe text. Only string sources are accepted, and only settings-to-string
 * output is handled here; other conversions go to the base class.
 */
using ALLATO.Common;
using GARTARO.ModelCoreWrapper;
using System;
using System.ComponentModel;
using System.Globalization;

namespace ALLATO.Core.DestinationProcessing
{
  internal class RecipeConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext argContext, Type argSourceType)
    {
      return argSourceType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext argContext, CultureInfo argCulture, object argValue)
    {
      // Parsing passes null for the remaining arguments, takes the color profile library from the
      // default environment and builds a new capabilities provider on each call.
      return argValue is string value ? DestinationSerializer.LoadDestinationProcessingSettings(null, value, EnvironmentCommon.Default.ColorProfileLibrary, null, new CapabilitiesProvider(), null) : base.ConvertFrom(argContext, argCulture, argValue);
    }

    public override object ConvertTo(ITypeDescriptorContext argContext, CultureInfo argCulture, object argValue, Type argDestinationType)
    {
      if (!(argValue is DestinationProcessingSettings destinationProcessingSettings) || !(argDestinationType == typeof(string)))
        return base.ConvertTo(argContext, argCulture, argValue, argDestinationType);
      // The text is written from the settings' recipe copy.
      McRecipePersistency.WriteToString(out string recipeText, destinationProcessingSettings.McRecipeCopy);
      return recipeText;
    }
  }
}
