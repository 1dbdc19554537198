/*
 * Instance wrapper for IUserAnalyticsMonitor that forwards every call unchanged to the matching
 * static method of UserAnalyticsMonitor. It has no fields, so all instances share that class's
 * static state, its running flags and its real-time callback. Calls made before
 * UserAnalyticsMonitor.Start still reach the static methods. The TrackFeature calls also feed the
 * real-time callback, while TrackFeatureDirect, TrackFeatureValueDirect and TrackFeatureValue go
 * only to the analytics framework.
 */
using System;

namespace ALLATO.Framework.UserAnalytics {
   public class UserAnalyticsMonitorInstance : IUserAnalyticsMonitor {
      public void TrackFeature( string argKey, string argValue ) {
         UserAnalyticsMonitor.TrackFeature(argKey, argValue);
      }

      public void TrackFeature(string argKey, int argValue) {
         UserAnalyticsMonitor.TrackFeature(argKey, argValue);
      }

      /// <summary>
      /// The entity id is sent along with the pair, and a null id is passed through as it is.
      /// </summary>
      public void TrackFeature(string argKey, int argValue, Guid? argEntityId) {
         UserAnalyticsMonitor.TrackFeature(argKey, argValue, argEntityId);
      }

      public void TrackFeature( string argKey, long argValue ) {
         UserAnalyticsMonitor.TrackFeature(argKey, argValue);
      }

      public void TrackFeature( string argKey, float argValue ) {
         UserAnalyticsMonitor.TrackFeature(argKey, argValue);
      }

      public void TrackFeature( string argKey, double argValue ) {
         UserAnalyticsMonitor.TrackFeature(argKey, argValue);
      }

      /// <summary>
      /// The static method sends the key with the value 1.
      /// </summary>
      public void TrackFeatureDirect( string argKey ) {
         UserAnalyticsMonitor.TrackFeatureDirect(argKey);
      }

      public void TrackFeatureValueDirect( string argKey, long argValue ) {
         UserAnalyticsMonitor.TrackFeatureValueDirect(argKey, argValue);
      }

      public void TrackFeatureValue( string argKey, string argSubKey, long argValue ) {
         // The static method merges the key and the sub-key into one path before sending.
         UserAnalyticsMonitor.TrackFeatureValue(argKey, argSubKey, argValue);
      }

      public void TrackException( bool argCrash, Exception argException, string argContextMessage, params object[] argS ) {
         UserAnalyticsMonitor.TrackException(argCrash, argException, argContextMessage, argS);
      }

      public void TrackProductInfo( string argAppVariant, string argAppLanguage ) {
         UserAnalyticsMonitor.TrackProductInfo(argAppVariant, argAppLanguage);
      }

      public void TrackProductMode( string argMode ) {
         UserAnalyticsMonitor.TrackProductMode(argMode);
      }

      public void TrackProfileId( string argProfileId ) {
         // A null profile id stops in the static method and is not forwarded.
         UserAnalyticsMonitor.TrackProfileId(argProfileId);
      }

      public void TrackRegistrationInfo( string argUser, string argLicense, string argRegistration ) {
         UserAnalyticsMonitor.TrackRegistrationInfo(argUser, argLicense, argRegistration);
      }
   }
}
