/*
 * Gives a read-only view of the next capture settings: ICC profile, optional orientation, the
 * styles from the library, copy sources for metadata and for other adjustments, a set of specific
 * adjustment keys, and an AI crop flag.
 */
using System.Collections.Generic;
using ALLATO.Core.StylesSupport;

namespace ALLATO.Core.Capture.NextCaptureSettings
{
	public interface INextCaptureSettingsReadonly
	{
		string NextCaptureIccProfile { get; }

		NextCaptureTypes.CopyFrom NextMetadataAdjustments { get; }

		float? NextOrientation { get; }

		NextCaptureTypes.CopyFrom NextOtherAdjustments { get; }

		IStyleInLibrary[] NextStyleAdjustments { get; }

		HashSet<string> SpecificNextOtherAdjustments { get; }

		bool NextCaptureAICrop { get; }
	}
}
