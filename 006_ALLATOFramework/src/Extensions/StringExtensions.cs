using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Framework.Extensions
{
	public static class StringExtensions
	{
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
