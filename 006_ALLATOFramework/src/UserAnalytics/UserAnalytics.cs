namespace ALLATO.Framework.UserAnalytics
{
	public static class UserAnalytics
	{
		/// <summary>The key under which a sub-feature's value is reported: "key/subkey".</summary>
		public static string GeneratePath(string argKey, string argSubkey) => argKey + "/" + argSubkey;
	}
}
