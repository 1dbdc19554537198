/*
 * Page targets for switching controls: capture, review, retake, insert after selected.
 */
namespace ALLATO.Core.Slipstream
{
	public enum SlipstreamUserControlsSwitchParam
	{
		CapturePage = 0,
		ReviewPage = 1,
		RetakePage = 2,
		InsertAfterSelectedPage = 3
	}
}
