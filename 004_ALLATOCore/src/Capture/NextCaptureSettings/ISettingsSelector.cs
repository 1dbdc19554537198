/*
 * Yields setting keys; an overload takes a use-only-specific flag and a list of specific settings.
 */
using System.Collections.Generic;

namespace ALLATO.Core.Capture.NextCaptureSettings
{
	public interface ISettingsSelector
	{
		IEnumerable<string> GetSettings();

		IEnumerable<string> GetSettings(bool argUseOnlySpecific, IEnumerable<string> argSpecificSettings);
	}
}
