/*
 * Lets callers report that a handle from the given image was just used.
 */
namespace ALLATO.Core.LocalAdjustments
{
	public interface ILocalAdjustmentsMemoryUsageControl
	{
		void JustUsedAHandleFromThisImage(ICoreImage argImg);
	}
}
