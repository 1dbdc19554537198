using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Framework.Extensions
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string argText) => string.IsNullOrEmpty(argText);

		public static bool IsNullOrWhiteSpace(this string argText) => string.IsNullOrWhiteSpace(argText);

		/// <summary>The text with its first character in upper case.</summary>
		public static string UpperFirstChar(this string argText) =>
			string.IsNullOrEmpty(argText) ? argText : char.ToUpper(argText[0]) + argText.Substring(1);

		/// <summary>
		/// The text as UTF-8 carries it: what cannot be encoded (a lone surrogate) becomes the
		/// replacement character.
		/// </summary>
		public static string ConvertUnicodeToUTF8(this string argText) =>
			argText == null ? null : System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(argText));

		/// <summary>
		/// The name itself when it is not taken, else the name with the first free number formatted by
		/// argSuffixFormat (e.g. " ({0})" gives "name (2)"); throws when argMaxIterations numbers are all taken.
		/// </summary>
		public static string Uniquify(this string argName, IEnumerable<string> argTakenNames, IEqualityComparer<string> argComparer, string argSuffixFormat, int argMaxIterations)
		{
			var taken = new HashSet<string>(argTakenNames, argComparer);
			if (!taken.Contains(argName))
			{
				return argName;
			}

			for (var i = 1; i <= argMaxIterations; i++)
			{
				var candidate = argName + string.Format(argSuffixFormat, i);
				if (!taken.Contains(candidate))
				{
					return candidate;
				}
			}

			throw new InvalidOperationException($"No free name for '{argName}' within {argMaxIterations} tries.");
		}
	}
}
