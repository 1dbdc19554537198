/*
 * Strips a repeated prefix from the front of a string.
 */
namespace ALLATO.Framework.Core.Extensions
{
	public static class StringTrimExtensions
	{
		/// <summary>Removes every leading occurrence of argPrefix (ordinal comparison).</summary>
		public static string TrimStart(this string argText, string argPrefix)
		{
			// An empty prefix would never shorten the text and would loop forever, so the text is
			// returned unchanged.
			if (string.IsNullOrEmpty(argPrefix))
			{
				return argText;
			}

			// Example: "abab-x" with "ab" loses two prefixes and gives "-x".
			while (argText.StartsWith(argPrefix, System.StringComparison.Ordinal))
			{
				argText = argText.Substring(argPrefix.Length);
			}

			return argText;
		}
	}
}
