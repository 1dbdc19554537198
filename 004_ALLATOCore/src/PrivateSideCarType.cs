/*
 * Lists the kinds of private sidecar file; one is passed to GetPrivateSideCarPath to choose the
 * path.
 */
namespace ALLATO.Core
{
	public enum PrivateSideCarType
	{
		ProxyFile = 0,
		FocusMaskFile = 1,
		LocalAdjustmentsFile = 2,
		XMPFile = 3,
		DenoiseFile = 4,
		StrayHairRemovalFile = 5
	}
}
