// Stand-in for the usage-analytics library (BriviVel.Analytics) that UserAnalyticsMonitor reports to.
// The analytics service is not rebuilt: every call is accepted and nothing is stored or sent.
using System;

namespace BriviVel.Analytics
{
	public class Exception : System.Exception
	{
	}

	public static class Framework
	{
		public static void Start(Guid argProductId, string argStoragePath, uint argLogInterval, uint argMinimumNumberOfValuesToKeepInCache) { }
		public static void Stop() { }
		public static void LogKeyValue(string argKey, string argValue, Guid? argEntityId = null) { }
		public static void LogKeyValue(string argKey, long argValue, Guid? argEntityId = null) { }
		public static void LogKeyValue(string argKey, double argValue) { }
		public static void LogProductInfo(string argProduct, string argVariant, string argLanguage) { }
		public static void LogProductMode(string argMode) { }
		public static void LogRegistrationInfo(string argUser, string argLicense, string argRegistration) { }
		public static void LogProfileId(string argProfileId) { }
		public static void LogProductVersion(int argMajor, int argMinor, int argBuild, int argRevision) { }
		public static void LogProductSignature(string argMainSignature, string argOtherSignature) { }
	}
}
