/*
 * Defines bit flags that can be combined; None is zero, and each other member is a single bit.
 */
using System;

namespace ALLATO.Core.DestinationProcessing
{
	[Flags]
	public enum ColorProfileProcessOptions
	{
		None = 0,
		ApplyMonitorProfile = 1,
		sRGB_formerly_known_as_WebContactSheetProfile = 2
	}
}
