/*
 * Setting kinds passed when a change affects thumbnail overlays: focus mask, profiles, crop look.
 */
namespace ALLATO.Core.Thumbnails
{
	public enum ApplicationSettingsTypes
	{
		FocusMask,
		Profiles,
		CropLook
	}
}
