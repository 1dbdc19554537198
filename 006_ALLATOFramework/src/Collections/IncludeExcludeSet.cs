using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	/// <summary>
	/// A set told by its exceptions: with IncludeByDefault every item except those in Exceptions is
	/// included, without it only the items in Exceptions are.
	/// </summary>
	public class IncludeExcludeSet<T>
	{
		public bool IncludeByDefault { get; set; }

		public HashSet<T> Exceptions { get; set; } = new HashSet<T>();

		public bool IsIncluded(T argItem) => IncludeByDefault != Exceptions.Contains(argItem);
	}
}
