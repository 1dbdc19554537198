using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	/// <summary>
	/// A set told by its marked items: with ExcludeMarkedItems every item except the marked ones is
	/// included, without it only the marked items are.
	/// </summary>
	public class IncludeExcludeSet<T>
	{
		public bool ExcludeMarkedItems { get; set; }

		public HashSet<T> MarkedItems { get; set; } = new HashSet<T>();

		public bool IsIncluded(T argItem) => ExcludeMarkedItems != MarkedItems.Contains(argItem);
	}
}
