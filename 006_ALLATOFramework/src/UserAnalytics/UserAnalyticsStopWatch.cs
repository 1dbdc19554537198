/*
 * Times a feature by reporting its start to UserAnalyticsMonitor.DefaultInstance when constructed
 * and its stop when disposed, so a using block brackets the timed work.
 */
using System;
using GARTARO.ResharperAnnotations;


namespace ALLATO.Framework.UserAnalytics
{
    public sealed class UserAnalyticsStopWatch : IDisposable
    {
        private UserAnalyticsMonitor.FeatureGroup featureGroup;
        private string feature;


        public UserAnalyticsStopWatch(UserAnalyticsMonitor.FeatureGroup featureGroup, string feature)
        {
            this.featureGroup = featureGroup;
            this.feature = feature;

            UserAnalyticsMonitor.DefaultInstance.TrackFeatureStart(featureGroup, feature);
        }


        /// <summary>
        /// No flag records disposal, so every call reports another stop.
        /// </summary>
        public void Dispose()
        {
            UserAnalyticsMonitor.DefaultInstance.TrackFeatureStop(featureGroup, feature);
        }
    }
}
