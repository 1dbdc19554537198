/*
 * Builds and reads GPU preference strings of the form "GpuPreference=N;". FormatRegistryValue
 * writes one from an option number, and FormatGraphicsPreference turns one back into a readable
 * label. Both use the same key, '=' and ';' constants, so the reader accepts what the writer
 * emits.
 */
using GARTARO.ResharperAnnotations;

using System.Collections.Generic;

namespace ALLATO.Framework {
	/// <summary>
	/// From https://devblogs.microsoft.com/directx/user-initiated-gpu-preferences/ also https://github.com/microsoft/DirectX-Specs/blob/master/d3d/Agility-SDK/HighPerformanceAdapterEnumeration.md
	/// </summary>
	public static class GraphicsPreferenceFormatter {
		private const string c_gpuPreferenceKey = "GpuPreference";

		private const char c_registryValueAssignment = '=';
		private const string c_registryValueSeparator = ";";

		public const string GraphicsOptionNull = "NULL";
		public const string GraphicsOptionEmpty = "EMPTY";
		public const string GraphicsOptionUnknown = "Unknown";

		public const int GpuOptionHighPerformance = 2;

		/// <summary>
		/// Options 0, 1 and 2 have labels; any other number falls through to the unknown result.
		/// </summary>
		private static readonly IDictionary<int, string> s_graphicsPreferenceOptionToString = new Dictionary<int, string> { { 0, "System Default" }, { 1, "Power Saving" }, { GpuOptionHighPerformance, "High Performance" } };

		/// <summary>
		/// For option 2 this yields "GpuPreference=2;".
		/// </summary>
		[NotNull]
		internal static string FormatRegistryValue(int argGraphicsPreferenceOption) => $"{c_gpuPreferenceKey}{c_registryValueAssignment}{argGraphicsPreferenceOption}{c_registryValueSeparator}";

		[NotNull]
		internal static string FormatGraphicsPreference([CanBeNull] string argGraphicsPreferenceRegistryValue) {
			if (argGraphicsPreferenceRegistryValue == null) {
				return GraphicsOptionNull;
			}

			if (argGraphicsPreferenceRegistryValue == string.Empty) {
				return GraphicsOptionEmpty;
			}

			var keyValue = argGraphicsPreferenceRegistryValue.Split(c_registryValueAssignment);
			// Only the text after the first '=' is parsed, and the key before it is not checked.
			// For example, "GpuPreference=2;" becomes "2" once ';' is removed, and 2 maps to "High
			// Performance".
			if (keyValue.Length > 1 && int.TryParse(keyValue[1].Replace(c_registryValueSeparator, string.Empty).Trim(), out var i) && s_graphicsPreferenceOptionToString.TryGetValue(i, out var result)) {
				return result;
			}

			// Unparsable or unmapped input is echoed in quotes, so "Foo" returns "Unknown 'Foo'".
			return $"{GraphicsOptionUnknown} '{argGraphicsPreferenceRegistryValue}'";
		}
	}
}
