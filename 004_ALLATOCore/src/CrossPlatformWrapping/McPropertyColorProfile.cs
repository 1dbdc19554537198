/*
 * Keeps the ColorProfile object in the non-cross-platform dictionary under the key "ColorProfile",
 * and writes only its file name as a string into the Model Core layer. Reads and set checks here
 * consult only that dictionary, not the Model Core string.
 */
using System.Collections.Generic;
using ALLATO.Common.ColorProfiles;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
	/// <summary>
	/// Wraps a Model Core (XPDict) "Mcp" Property which stores no value in the
	/// Model Core dictionary as it is not cross platform persistable.
	/// </summary>
	internal class McPropertyColorProfile : McProperty
	{
		/// <summary>
		/// The 50 is passed to the base constructor.
		/// </summary>
		public McPropertyColorProfile()
			: base(50)
		{
		}

		public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
		{
			return argNotCrossPlatformLayer.TryGetValue("ColorProfile", out argValue);
		}

		public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
		{
			argNotCrossPlatformLayer["ColorProfile"] = argValue;
			if (argValue != null)
			{
				// A non-null value must be a ColorProfile, or this cast throws; null writes an
				// empty string instead.
				argMcLayer.SetString(PropertyEnumName, ((ColorProfile)argValue).FileName);
			}
			else
			{
				argMcLayer.SetString(PropertyEnumName, string.Empty);
			}
		}

		public override bool IsPropertySet(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
		{
			return argNotCrossPlatformLayer.ContainsKey("ColorProfile");
		}

		public override void ResetProperty(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer)
		{
			argNotCrossPlatformLayer.Remove("ColorProfile");
			// The dictionary entry is removed first, so IsPropertySet reports false; the base
			// reset then runs with both layers.
			base.ResetProperty(argMcLayer, argNotCrossPlatformLayer);
		}
	}
}
