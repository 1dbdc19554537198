/*
 * Tests single flags of the SilentModeOptions flag set so callers need not repeat the bit masking.
 */
namespace ALLATO.Core.ModelEntities.Internals.Document
{
	public static class SilentModeOptionsExtensions
	{
		public static bool AreConfirmationsSilent(this SilentModeOptions argOptions)
		{
			// True whenever this flag is set, whatever other flags are combined with it.
			return (argOptions & SilentModeOptions.SilenceConfirmations) == SilentModeOptions.SilenceConfirmations;
		}

		public static bool IsProgressSilent(this SilentModeOptions argOptions)
		{
			return (argOptions & SilentModeOptions.SilenceProgress) == SilentModeOptions.SilenceProgress;
		}

	}
}
