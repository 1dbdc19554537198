/*
 * Wraps a List and locks on that list in every member, so each call is atomic on its own. An index
 * passed to the indexer, Insert or RemoveAt is checked by the List inside the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	/// <summary>A list guarded by a lock; enumeration walks a copy.</summary>
	public class ThreadSafeList<T> : IList<T>, IReadOnlyList<T>
	{
		public T this[int argIndex]
		{
			get { lock (m_list) return m_list[argIndex]; }
			set { lock (m_list) m_list[argIndex] = value; }
		}

		public bool IsReadOnly => false;

		public int IndexOf(T argItem)
		{
			lock (m_list) return m_list.IndexOf(argItem);
		}

		public void Insert(int argIndex, T argItem)
		{
			lock (m_list) m_list.Insert(argIndex, argItem);
		}

		public void RemoveAt(int argIndex)
		{
			lock (m_list) m_list.RemoveAt(argIndex);
		}

		public void CopyTo(T[] argArray, int argArrayIndex)
		{
			lock (m_list) m_list.CopyTo(argArray, argArrayIndex);
		}

		public int Count
		{
			get { lock (m_list) return m_list.Count; }
		}

		public void Add(T argItem)
		{
			lock (m_list) m_list.Add(argItem);
		}

		public bool Remove(T argItem)
		{
			lock (m_list) return m_list.Remove(argItem);
		}

		public int RemoveAll(Predicate<T> argMatch)
		{
			// The predicate runs while the lock is held, so other threads calling this list wait
			// until it finishes.
			lock (m_list) return m_list.RemoveAll(argMatch);
		}

		public bool Contains(T argItem)
		{
			lock (m_list) return m_list.Contains(argItem);
		}

		public void Clear()
		{
			lock (m_list) m_list.Clear();
		}

		public void Sort(Comparison<T> argComparison)
		{
			// The comparison also runs inside the lock for the whole sort.
			lock (m_list) m_list.Sort(argComparison);
		}

		public IEnumerator<T> GetEnumerator()
		{
			// ToArray copies under the lock. The foreach then walks that snapshot without holding
			// the lock, so later changes neither show up nor throw.
			lock (m_list) return ((IEnumerable<T>)m_list.ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private readonly List<T> m_list = new List<T>();
	}
}
