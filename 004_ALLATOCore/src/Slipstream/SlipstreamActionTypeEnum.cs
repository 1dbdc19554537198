/*
 * Slipstream action kinds: job management, capture, recapture, insert before selected, review.
 */
namespace ALLATO.Core.Slipstream
{
	public enum SlipstreamActionTypeEnum
	{
		JobManagement = 0,
		Capture = 1,
		Recapture = 2,
		InsertBeforeSelected = 3,
		Review = 4
	}
}
