/*
 * Two Slipstream view modes, default and fullscreen, valued 0 and 1.
 */
namespace ALLATO.Core.Slipstream
{
	public enum SlipstreamViewModeParam
	{
		Default = 0,
		Fullscreen = 1
	}
}
