using System;
using System.Collections.Generic;

namespace ALLATO.Framework.Extensions
{
	public static class EnumerableExtensions
	{
		/// <summary>Runs the action on each item, in order.</summary>
		public static void ForEach<T>(this IEnumerable<T> argSource, Action<T> argAction)
		{
			foreach (var item in argSource)
			{
				argAction(item);
			}
		}
	}
}
