using System.Collections.Specialized;
using ALLATO.Framework.Extensions;

namespace ALLATO.Framework.Collections;

/// <transl><cs>
/// <summary>
/// Represents a hash set of items that can raise events when collection is changed
/// </summary>
/// </cs></transl>
public class ThreadSafeObservableHashSet<T> : ThreadSafeHashSet<T>, INotifyCollectionChanged
{
	/// <transl><cs>
	/// <summary>
	/// Occurs when the collection changes
	/// </summary>
	/// </cs></transl>
	public event NotifyCollectionChangedEventHandler CollectionChanged;

	private readonly object m_addLock = new object();

	/// <transl><cs>
	/// <summary>
	/// Removes specified item from collection
	/// </summary>
	/// </cs></transl>
	public override bool Remove(T argItem)
	{
		bool retVal = base.Remove(argItem);
		if (retVal)
		{
			// CollectionChanged may be null; RaiseEvent is relied on to handle having no
			// subscribers.
			CollectionChanged.RaiseEvent(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, argItem));
		}

		return retVal;
	}

	/// <transl><cs>
	/// <summary>
	/// Adds item to collection
	/// </summary>
	/// <param name="argItem">Item to add</param>
	/// </cs></transl>
	public override void Add(T argItem)
	{
		// The event fires only for a real addition, never for a duplicate.
		lock (m_addLock)
		{
			if (Contains(argItem))
			{
				return;
			}

			base.Add(argItem);
		}
		CollectionChanged.RaiseEvent(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, argItem));
	}

	/// <transl><cs>
	/// <summary>
	/// Clears the collection
	/// </summary>
	/// </cs></transl>
	public override void Clear()
	{
		base.Clear();
		// Reset rather than Remove, so listeners do not get the removed items.
		CollectionChanged.RaiseEvent(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}
}
