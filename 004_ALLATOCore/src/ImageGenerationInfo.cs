/*
 * Records the sidecar XMP preference and maps the two flags onto read priorities for the IPTC-NAA
 * and application-notes tags, which are handed to the native library in a single IC_SetPreferences
 * call.
 */
using ImgCore;
namespace ALLATO.Core;

public static class ImageGenerationInfo
{
	public static bool PreferSideCarXMP { get; private set; }

	public static void SetMetadataPreferences(bool argPreferEmbedded, bool argPreferSideCar)
	{
		PreferSideCarXMP = argPreferSideCar;
		IC_Preferences preferences = default(IC_Preferences);
		// With neither flag set, NAA gets 1 and notes gets 2; with only embedded preferred, notes
		// gets 1 and NAA gets 2.
		if (!argPreferEmbedded && !argPreferSideCar)
		{
			preferences.IPTCReadPriorityIPTCNAATag = 1u;
			preferences.IPTCReadPriorityApplicationNotesTag = 2u;
		}
		else if (!argPreferEmbedded)
		{
			preferences.IPTCReadPriorityIPTCNAATag = 2u;
			preferences.IPTCReadPriorityApplicationNotesTag = 3u;
		}
		else if (!argPreferSideCar)
		{
			preferences.IPTCReadPriorityApplicationNotesTag = 1u;
			preferences.IPTCReadPriorityIPTCNAATag = 2u;
		}
		else
		{
			preferences.IPTCReadPriorityApplicationNotesTag = 2u;
			preferences.IPTCReadPriorityIPTCNAATag = 3u;
		}
		ImgCoreDll.IC_SetPreferences(ref preferences);
	}
}
