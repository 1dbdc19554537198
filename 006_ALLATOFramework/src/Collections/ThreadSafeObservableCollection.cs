/*
 * Keeps a list of unique, non-null items that raises collection-changed events and, when SortOrder
 * is set, places each inserted or replaced item at its sorted position by binary search. Two locks
 * work together: the public WriteLock monitor serializes each writer from its checks through its
 * event, while an inner read/write lock guards the contents and is held for writing only around
 * the actual list and hash-set change. Readers such as the indexer, Count, Contains and
 * enumeration take the read lock. A HashSet mirrors the items for Contains and duplicate
 * rejection, and events are raised after the contents write lock is released but while WriteLock
 * is still held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Threading;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Framework.Collections;

public class ThreadSafeObservableCollection<T> : SortableCollection<T>, INotifyCollectionChanged, IP1ReadOnlyObservableCollection<T>, IReadOnlyList<T>, INotifyCollectionChangedExt, IList<T>, IList, IReadWriteSynchronizationObject where T : class
{
	public event NotifyCollectionChangedEventHandler CollectionChanged;

	private List<T> InnerList => (List<T>)Items;

	protected sealed override void InsertItem(int index, T item)
	{
		lock (WriteLock)
		{
			CheckReentrancy();
			// Null and already-present items are dropped silently with no event, which keeps the
			// list and SearchHashSet holding the same items.
			if (item == null || SearchHashSet.Contains(item))
			{
				return;
			}

			if (SortOrderNoLocking != null)
			{
				// With a sort order the caller's index is ignored; for [1,3,5] and item 4,
				// BinarySearch returns ~2, whose complement 2 gives [1,3,4,5].
				index = InnerList.BinarySearch(item, SortOrderNoLocking);
				if (index < 0)
				{
					index = ~index;
				}
			}

			// The hook runs before the item is stored, under WriteLock only.
			OnAddItem(item);
			using (CreateDisposableContentsWriteLock())
			{
				SearchHashSet.Add(item);
				base.InsertItem(index, item);
			}

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
		}
	}

	protected sealed override void SetItem(int index, T item)
	{
		lock (WriteLock)
		{
			CheckReentrancy();
			// An item already in the collection cannot replace another, so moving an item this way
			// is rejected rather than duplicated.
			if (item == null || SearchHashSet.Contains(item))
			{
				return;
			}

			T oldItem = base[index];
			if (oldItem == item)
			{
				return;
			}

			int insertIndex = index;
			if (SortOrderNoLocking != null)
			{
				insertIndex = InnerList.BinarySearch(item, SortOrderNoLocking);
				if (insertIndex < 0)
				{
					insertIndex = ~insertIndex;
				}

				// The search ran on the list still holding the old item, so a slot after it shifts
				// down once that item is removed; replacing index 0 of [1,3,5,7] with 6 finds 3,
				// adjusted to 2, giving [3,5,6,7].
				if (insertIndex > index)
				{
					insertIndex--;
				}
			}

			OnReplaceItem(oldItem, item);
			using (CreateDisposableContentsWriteLock())
			{
				SearchHashSet.Remove(oldItem);
				SearchHashSet.Add(item);
				// Remove then insert at the sorted position. When the item moved, Remove and Add
				// events are raised instead of Replace.
				base.RemoveItem(index);
				base.InsertItem(insertIndex, item);
			}

			// A Replace event fits only when the new item lands in the old slot; otherwise
			// observers get a Remove then an Add.
			if (insertIndex == index)
			{
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
			}
			else
			{
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem, index));
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, insertIndex));
			}
		}
	}

	protected sealed override void RemoveItem(int index)
	{
		lock (WriteLock)
		{
			CheckReentrancy();
			T currentItem = base[index];
			OnRemoveItem(currentItem);
			using (CreateDisposableContentsWriteLock())
			{
				SearchHashSet.Remove(currentItem);
				base.RemoveItem(index);
			}

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, currentItem, index));
		}
	}

	protected sealed override void ClearItems()
	{
		lock (WriteLock)
		{
			CheckReentrancy();
			// The snapshot is taken before clearing so the hooks and the single multi-item Remove
			// event can still name every removed item.
			List<T> clone = new(Items);
			using (CreateDisposableContentsWriteLock())
			{
				SearchHashSet.Clear();
				base.ClearItems();
			}

			foreach (T item in clone)
			{
				OnRemoveItem(item);
			}

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (IList)clone));
		}
	}

	public new void Insert(int index, T item)
	{
		base.Insert(index, item);
	}

	/// <summary>
	/// Removes item from collection
	/// </summary>
	/// <param name="item">Item to remove,</param>
	/// <returns>True if removed, false if not</returns>
	public new bool Remove(T item)
	{
		lock (WriteLock)
		{
			// Monitor locks are reentrant, so taking WriteLock here does not block the write path
			// that base.Remove may enter.
			return base.Remove(item);
		}
	}

	public new T this[int argIndex]
	{
		get
		{
			using (CreateDisposableContentsReadLock())
			{
				return base[argIndex];
			}
		}
		set => SetItem(argIndex, value);
	}

	public new int Count
	{
		get
		{
			using (CreateDisposableContentsReadLock())
			{
				return base.Count;
			}
		}
	}

	/// <summary>
	/// As an iterator, the read lock is taken on the first MoveNext and held until enumeration ends
	/// or the enumerator is disposed; writing to the collection inside such a loop asks for the
	/// write lock while the read lock is held, which CreateDisposableContentsWriteLock logs.
	/// </summary>
	public new IEnumerator<T> GetEnumerator()
	{
		using (CreateDisposableContentsReadLock())
		{
			foreach (T item in Items)
			{
				yield return item;
			}
		}
	}

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		return GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	T IList<T>.this[int argIndex]
	{
		get => this[argIndex];
		set => this[argIndex] = value;
	}

	int IList<T>.IndexOf(T item)
	{
		using (CreateDisposableContentsReadLock())
		{
			if (SortOrderNoLocking != null)
			{
				// The unlocked comparer accessor is used because the read lock is already held
				// here.
				return InnerList.IndexOfSorted(item, SortOrderNoLocking);
			}

			return base.IndexOf(item);
		}
	}

	void IList<T>.Insert(int index, T item)
	{
		Insert(index, item);
	}

	void IList<T>.RemoveAt(int index)
	{
		RemoveAt(index);
	}

	int ICollection<T>.Count => Count;

	void ICollection<T>.Add(T item)
	{
		Add(item);
	}

	void ICollection<T>.Clear()
	{
		Clear();
	}

	bool ICollection<T>.Contains(T item)
	{
		return Contains(item);
	}

	void ICollection<T>.CopyTo(T[] array, int arrayIndex)
	{
		CopyTo(array, arrayIndex);
	}

	bool ICollection<T>.Remove(T item)
	{
		return Remove(item);
	}

	object IList.this[int argIndex]
	{
		get => this[argIndex];
		set => this[argIndex] = (T)value;
	}

	int IList.Add(object value)
	{
		Add((T)value);
		return Count - 1;
	}

	void IList.Clear()
	{
		Clear();
	}

	bool IList.Contains(object value)
	{
		return Contains((T)value);
	}

	int IList.IndexOf(object value)
	{
		using (CreateDisposableContentsReadLock())
		{
			return IndexOf((T)value);
		}
	}

	void IList.Insert(int index, object value)
	{
		Insert(index, (T)value);
	}

	void IList.Remove(object value)
	{
		Remove((T)value);
	}

	void IList.RemoveAt(int index)
	{
		RemoveAt(index);
	}

	protected sealed override void InternalSort(Action sortAction)
	{
		lock (WriteLock)
		{
			CheckReentrancy();
			using (CreateDisposableContentsWriteLock())
			{
				base.InternalSort(sortAction);
			}

			// Cannot do a perfect collection event here, so have to raise reset
			OnCollectionChanged(new NotifyCollectionChangedExtEventArgs(NotifyCollectionChangedExtAction.Sort, NotifyCollectionChangedAction.Reset));
		}
	}

	public override bool Exist(Predicate<T> match)
	{
		using (CreateDisposableContentsReadLock())
		{
			return base.Exist(match);
		}
	}

	public override T Find(Predicate<T> match)
	{
		using (CreateDisposableContentsReadLock())
		{
			return base.Find(match);
		}
	}

	/// <summary>
	/// Reads the field without a lock; meant for code already holding WriteLock or the contents
	/// read lock.
	/// </summary>
	private IComparer<T> SortOrderNoLocking => m_sortOrder;

	public IComparer<T> SortOrder
	{
		get
		{
			using (CreateDisposableContentsReadLock())
			{
				return m_sortOrder;
			}
		}
		set
		{
			lock (WriteLock)
			{
				if (Equals(m_sortOrder, value))
				{
					return;
				}

				using (CreateDisposableContentsWriteLock())
				{
					// Only the field is written under the contents write lock; setting null keeps
					// the current order instead of restoring an older one.
					m_sortOrder = value;
				}

				if (m_sortOrder != null)
				{
					Sort(m_sortOrder);
				}
			}
		}
	}

	/// <summary>
	/// Public so outside code can hold it around several calls and keep other writers out for the
	/// whole batch.
	/// </summary>
	public object WriteLock { get; } = new();

	protected virtual void MoveItem(int oldIndex, int newIndex)
	{
		lock (WriteLock)
		{
			if (oldIndex >= base.Count || oldIndex < 0 || newIndex < 0 || newIndex >= base.Count)
			{
				throw new IndexOutOfRangeException();
			}

			T item = base[oldIndex];
			using (CreateDisposableContentsWriteLock())
			{
				// Works on Items directly, so the InsertItem and RemoveItem overrides, their hooks
				// and SearchHashSet are bypassed and only one Move event is raised.
				Items.RemoveAt(oldIndex);
				Items.Insert(newIndex, item);
			}

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
		}
	}

	public void Move(int oldIndex, int newIndex)
	{
		MoveItem(oldIndex, newIndex);
	}

	public void MoveItemIfNeeded(T argItem)
	{
		IComparer<T> sortOrderCopy = SortOrder;
		if (sortOrderCopy == null)
		{
			return;
		}

		MoveItemIfNeeded(argItem, sortOrderCopy);
	}

	public void Resort(IComparer<T> argComparer)
	{
		lock (WriteLock)
		{
			if (argComparer == null)
			{
				if (SortOrderNoLocking != null)
				{
					argComparer = SortOrderNoLocking;
				}
				else
				{
					return;
				}
			}

			// Moves happen one slot at a time against a sorted copy; [C,A,B] becomes [A,C,B] then
			// [A,B,C], raising one Move event per step instead of a reset.
			List<T> sortedCopy = new(Items);
			sortedCopy.Sort(argComparer);
			for (int i = 0; i < sortedCopy.Count; i++)
			{
				T item = sortedCopy[i];

				if (Items[i] != item)
				{
					MoveItem(Items.IndexOf(item), i);
				}
			}
		}
	}

	public bool MoveItemIfNeeded(T argItem, IComparer<T> argComparer)
	{
		lock (WriteLock)
		{
			if (!SearchHashSet.Contains(argItem))
			{
				return false;
			}

			if (argComparer == null)
			{
				if (SortOrderNoLocking != null)
				{
					argComparer = SortOrderNoLocking;
				}
				else
				{
					return false;
				}
			}

			// Finds the target position by sorting a full copy, so each call costs a sort of the
			// whole list even when the item stays put.
			List<T> sortedCopy = new(Items);
			int oldIndex = sortedCopy.IndexOf(argItem);
			sortedCopy.Sort(argComparer);
			int newIndex = sortedCopy.IndexOf(argItem);
			// The oldIndex guard covers an item that SearchHashSet holds but the list lookup does
			// not find.
			if (newIndex != oldIndex && oldIndex >= 0)
			{
				MoveItem(oldIndex, newIndex);
				return true;
			}

			return false;
		}
	}

	protected virtual void OnReplaceItem(T oldItem, T newItem)
	{
	}

	protected virtual void OnAddItem(T item)
	{
	}

	protected virtual void OnRemoveItem(T item)
	{
	}

	private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
	{
		// The flag lets CheckReentrancy notice a handler that changes the collection while the
		// event is being raised.
		m_isEventRaising = true;
		try
		{
			CollectionChanged?.RaiseEvent(this, e);
		}
		catch (Exception exception)
		{
			// The failure is recorded and then rethrown, and the finally block clears the flag
			// either way.
			UserAnalyticsMonitor.TrackException(false, exception, "Raising collection changed event failed, re-throwing");
			throw;
		}
		finally
		{
			m_isEventRaising = false;
		}
	}

	private void CheckReentrancy()
	{
		if (m_isEventRaising)
		{
			// Only reports the problem; nothing is thrown, so the modification still goes ahead.
			Log.LogLineAndDebugFail("Attempt to modify collection during collection changed event!");
		}
	}

	private bool m_isEventRaising;
	private IComparer<T> m_sortOrder;

	private readonly IReadWriteLockable m_innerContentsRWLock = LockFactory.DefaultInstance.CreateReadWriteLock(LockFactory.SpecialLockType.DefaultLock);
	private IDisposable CreateDisposableContentsReadLock()
	{
		return m_innerContentsRWLock.LockDisposable(LockType.ReadLock, LockingOptions.Default);
	}

	private IDisposable CreateDisposableContentsWriteLock()
	{
		// The write lock is still requested after logging; the stack trace shows which caller
		// already holds a read lock.
		if (m_innerContentsRWLock.HasReadLock)
		{
			Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, "Asking for write lock when there is a read lock. Possible deadlock/crash.");
			Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, Environment.StackTrace);
		}
		return m_innerContentsRWLock.LockDisposable(LockType.WriteLock, LockingOptions.Default);
	}

	public new bool Contains(T item)
	{
		using (CreateDisposableContentsReadLock())
		{
			// Membership comes from the hash set, not a scan of the list.
			return SearchHashSet.Contains(item);
		}
	}

	private readonly HashSet<T> m_searchHashSet = new();

	private HashSet<T> SearchHashSet => m_searchHashSet;

	int IP1ReadOnlyObservableCollection<T>.IndexOf(object argItem)
	{
		using (CreateDisposableContentsReadLock())
		{
			if (SortOrderNoLocking != null)
			{
				return InnerList.IndexOfSorted((T)argItem, SortOrderNoLocking);
			}
			return base.IndexOf((T)argItem);
		}
	}

	/// <summary>
	/// Callers can hold this across several reads so no writer taking the contents write lock
	/// changes the list between them.
	/// </summary>
	public IDisposable GetReadLock()
	{
		return CreateDisposableContentsReadLock();
	}

	public T FirstOrDefault()
	{
		// Count and the first element are read under one read lock so the list cannot be emptied
		// between the check and the read.
		using (GetReadLock())
		{
			return Count > 0 ? this[0] : null;
		}
	}
}
