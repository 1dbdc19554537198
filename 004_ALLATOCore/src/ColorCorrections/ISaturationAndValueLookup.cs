/*
 * Returns a full HSV color for a given hue.
 */
using ALLATO.Common;

namespace ALLATO.Core.ColorCorrections
{
	public interface ISaturationAndValueLookup
	{
		ColorHSV GetHSV(float argHue);
	}
}
