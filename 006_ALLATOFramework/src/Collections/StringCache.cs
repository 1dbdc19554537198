using System.Collections.Concurrent;

namespace ALLATO.Framework.Collections
{
	/// <summary>Hands out one shared instance per distinct string, so equal values read many times share one reference.</summary>
	public static class StringCache
	{
		public static string GetReference(string argValue)
		{
			return argValue == null ? null : s_strings.GetOrAdd(argValue, argValue);
		}

		private static readonly ConcurrentDictionary<string, string> s_strings = new ConcurrentDictionary<string, string>();
	}
}
