using System.Collections.Generic;
using System.Collections.Specialized;

namespace ALLATO.Framework.Collections
{
	public interface IReadOnlyObservableCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged
	{
	}

	/// <summary>Read-only observable list that also finds an item given as object (-1 when it is no T).</summary>
	public interface IP1ReadOnlyObservableCollection<out T> : IReadOnlyObservableCollection<T>
	{
		int IndexOf(object argItem);
	}
}
