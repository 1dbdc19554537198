/*
 * Page transitions: slide left, right, down or up, or none.
 */
namespace ALLATO.Core.Slipstream
{
	public enum SlipstreamPageTransitionType
	{
		SlideLeft = 0,
		SlideRight = 1,
		SlideDown = 2,
		SlideUp = 3,
		None = 4
	}
}
