/*
 * Lists the copy sources for next capture settings. The numbers are explicit and skip four and
 * five, so each value is its own number and not its position in the list.
 */
namespace ALLATO.Core.Capture.NextCaptureSettings
{
	public static class NextCaptureTypes
	{
		public enum CopyFrom
		{
			defaults = 1,
			from_last = 2,
			from_primary = 3,
			from_clipboard = 6,
			from_last_specific = 7,
			from_primary_specific = 8,
			from_last_variants = 9,
			from_primary_variants = 10
		}
	}
}
