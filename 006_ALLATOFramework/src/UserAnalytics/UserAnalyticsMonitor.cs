/*
 * Static front for an external analytics framework. Start configures it once with a storage path
 * and sends the product version, the signatures and the beta mode; Stop shuts it down while it is
 * running. The TrackFeature overloads send a key-value pair and also pass a time-stamped text to
 * the callback given to Start, which does nothing by default. The other Track methods forward
 * straight to the framework. Two static flags record whether Start has run and whether the
 * framework is running.
 */
using System;

namespace ALLATO.Framework.UserAnalytics {

   [System.Reflection.Obfuscation( Feature = "+ctrl flow;+rename", Exclude = false,
                                   ApplyToMembers = true )]

   public class UserAnalyticsMonitor {
      private const string c_briviVelAnalyticsProductId = "00000000-0000-0000-0000-000000000000";

      /// <summary>
      /// Every TrackFeature overload builds the callback text as "[long time] key : value"; key
      /// "Zoom" with value 2 gives "[time] Zoom : 2" before the pair is forwarded.
      /// </summary>
      public static void TrackFeature(string key, string value) {
         s_setRealTimeAnalytics($"[{DateTime.Now.ToLongTimeString()}] {key} : {value}");
         BriviVel.Analytics.Framework.LogKeyValue(key, value);
      }

      public static void TrackFeature(string key, string value, Guid? entityId) {
         s_setRealTimeAnalytics($"[{DateTime.Now.ToLongTimeString()}] {key} : {value}");
         BriviVel.Analytics.Framework.LogKeyValue(key, value, entityId);
      }

      public static void TrackFeature(string key, int value) {
         s_setRealTimeAnalytics($"[{DateTime.Now.ToLongTimeString()}] {key} : {value}");
         BriviVel.Analytics.Framework.LogKeyValue(key, value);
      }

      public static void TrackFeature(string key, int value, Guid? entityId) {
         s_setRealTimeAnalytics($"[{DateTime.Now.ToLongTimeString()}] {key} : {value}");
         BriviVel.Analytics.Framework.LogKeyValue(key, value, entityId);
      }
      public static void TrackFeature(string key, long value) {
         s_setRealTimeAnalytics($"[{DateTime.Now.ToLongTimeString()}] {key} : {value}");
         BriviVel.Analytics.Framework.LogKeyValue(key, value);
      }

      public static void TrackFeature(string key, float value) {
         s_setRealTimeAnalytics($"[{DateTime.Now.ToLongTimeString()}] {key} : {value}");
         BriviVel.Analytics.Framework.LogKeyValue(key, value);
      }

      public static void TrackFeature(string key, double value) {
         s_setRealTimeAnalytics($"[{DateTime.Now.ToLongTimeString()}] {key} : {value}");
         BriviVel.Analytics.Framework.LogKeyValue(key, value);
      }

      /// <summary>
      /// s_isRunning gates Stop, while s_wasStarted makes Start a one-time call, since Stop never
      /// clears it.
      /// </summary>
      private static bool s_isRunning = false;
      private static bool s_wasStarted = false;
      /// <summary>
      /// The no-op default lets TrackFeature be called before Start, or without any callback, with
      /// no null check.
      /// </summary>
      private static Action<string> s_setRealTimeAnalytics = (argString) => { };

      /// <summary>
      /// Instance through which the engine's own analytics events are forwarded.
      /// </summary>
      public static UserAnalyticsMonitorInstance DefaultInstance { get; } = new UserAnalyticsMonitorInstance();

      /// <summary>
      /// The key is sent as given, without a sub-key path.
      /// </summary>
      public static void TrackFeatureDirect( string key ) {
         // Records the key with the fixed value 1 and skips the real-time callback.
         BriviVel.Analytics.Framework.LogKeyValue(key, 1);
      }

      public static void TrackFeatureValueDirect( string key, long value ) {
         BriviVel.Analytics.Framework.LogKeyValue(key, value);
      }

      public static void TrackFeatureValue( string key, string subkey, long value ) {
         // The key and the sub-key are combined by UserAnalytics.GeneratePath into the single key
         // that is sent.
         var path = UserAnalytics.GeneratePath(key, subkey);
         BriviVel.Analytics.Framework.LogKeyValue(path, value);
      }

      public static void TrackProductInfo( string argAppVariant, string argAppLanguage ) {
         BriviVel.Analytics.Framework.LogProductInfo("BriviVel", argAppVariant, argAppLanguage);
      }

      public static void TrackProductMode( string argMode ) {
         BriviVel.Analytics.Framework.LogProductMode(argMode);
      }

      public static void TrackRegistrationInfo( string argUser, string argLicense, string argRegistration ) {
         BriviVel.Analytics.Framework.LogRegistrationInfo(argUser, argLicense, argRegistration);
      }

      public static void TrackProfileId( string argProfileId ) {
         // A null profile id is ignored and not forwarded.
         if (argProfileId == null) {
            return;
         }
         BriviVel.Analytics.Framework.LogProfileId(argProfileId);
      }

      public static void TrackException( bool argCrash, Exception argException, string argContextMessage, params object[] argS ) {
      }

      public static void Start( Version argVersionInfo, bool argIsBeta, string argStoragePath, string argMainSignature, string argOtherSignature, Action<string> argSetRealTimeAnalytics ) {
         if (s_wasStarted) {
            return;
         }

         // The callback is replaced only when one is given, so passing null keeps the current one.
         // InvalidOperationException and the framework's own exception type are swallowed, and the
         // steps after this block still run.
         try {
            if (argSetRealTimeAnalytics != null) {
               s_setRealTimeAnalytics = argSetRealTimeAnalytics;
            }

            var productID = new Guid(c_briviVelAnalyticsProductId);
            uint logInterval = 500;
            uint minimumNumberOfValuesToKeepInCache = 10;
            BriviVel.Analytics.Framework.Start(productID, argStoragePath, logInterval, minimumNumberOfValuesToKeepInCache);
         }
         catch (InvalidOperationException ) {
         }
         catch (BriviVel.Analytics.Exception) {
         }

         // Build and Revision are -1 for a Version made with only two or three parts, and they are
         // passed on unchanged.
         int major = argVersionInfo.Major;
         int minor = argVersionInfo.Minor;
         int build = argVersionInfo.Build;
         int revision = argVersionInfo.Revision;
         BriviVel.Analytics.Framework.LogProductVersion(major, minor, build, revision);
         BriviVel.Analytics.Framework.LogProductSignature(argMainSignature, argOtherSignature);


         if (argIsBeta) {
            BriviVel.Analytics.Framework.LogProductMode("Beta");
         }

         // Both flags are set even when the framework's Start failed inside the try block above.
         s_isRunning = true;
         s_wasStarted = true;
      }

      public static void Stop() {
         // Does nothing unless Start has completed; after Stop, a new Start returns at once
         // because s_wasStarted stays set.
         if (!s_isRunning) {
            return;
         }
         BriviVel.Analytics.Framework.Stop();

         s_isRunning = false;
      }
   }
}
