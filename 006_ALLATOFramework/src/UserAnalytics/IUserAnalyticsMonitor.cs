using System;

namespace ALLATO.Framework.UserAnalytics
{
	/// <summary>Reports feature use; UserAnalyticsMonitorInstance forwards to the static UserAnalyticsMonitor.</summary>
	public interface IUserAnalyticsMonitor
	{
		void TrackFeature(string argKey, string argValue);
		void TrackFeature(string argKey, int argValue);
		void TrackFeature(string argKey, int argValue, Guid? argEntityId);
		void TrackFeature(string argKey, long argValue);
		void TrackFeature(string argKey, float argValue);
		void TrackFeature(string argKey, double argValue);
		void TrackFeatureValue(string argKey, string argSubKey, long argValue);
		void TrackException(bool argCrash, Exception argException, string argContextMessage, params object[] argS);
		void TrackProductInfo(string argAppVariant, string argAppLanguage);
		void TrackProductMode(string argMode);
		void TrackProfileId(string argProfileId);
		void TrackRegistrationInfo(string argUser, string argLicense, string argRegistration);
	}
}
