/*
 * Tracks an analytics feature use when a variant's DenoiseMethod changes to EnhancedNR; changes to
 * other property names are ignored.
 */
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    using ALLATO.Framework.UserAnalytics;

    internal static class VariantPropertyOnUseReporting
	{
		internal const string c_analyticsDenoiseUseRoot = "Tool|Noise|Use";
		internal const string c_analyticsEnhancedDenoiseKey = "EnhancedDenoise";

		internal static void ReportIfTrackedPropertyUsed(
			IUserAnalyticsMonitor argUserAnalyticsMonitor,
			string argPropertyName,
			object? argOldValue,
			object? argNewValue)
		{
			if (argPropertyName == nameof(ICoreVariant.DenoiseMethod))
			{
				ReportDenoiseIfGotEnabled(argUserAnalyticsMonitor, argOldValue, argNewValue);
			}
		}

		private static void ReportDenoiseIfGotEnabled(IUserAnalyticsMonitor argUserAnalyticsMonitor, object? argOldValue, object? argNewValue)
		{
			// With pattern matching, a null or non-DenoiseMethod old value counts as not enabled,
			// so a switch to EnhancedNR is tracked, but setting EnhancedNR when it is already on
			// is not.
			if (argNewValue is DenoiseMethod.EnhancedNR
				&& argOldValue is not DenoiseMethod.EnhancedNR)
			{
				argUserAnalyticsMonitor.TrackFeature(c_analyticsDenoiseUseRoot, c_analyticsEnhancedDenoiseKey);
			}
		}
    }
}
