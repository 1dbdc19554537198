/*
 * Wraps a HashSet that is itself the lock for every member, so each call is atomic on its own. A
 * Contains followed by an Add is two separate locked steps.
 */
using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	/// <summary>A hash set guarded by a lock; enumeration walks a copy.</summary>
	public class ThreadSafeHashSet<T> : IEnumerable<T>
	{
		public int Count
		{
			get { lock (m_set) return m_set.Count; }
		}

		public virtual void Add(T argItem)
		{
			lock (m_set) m_set.Add(argItem);
		}

		public virtual bool Remove(T argItem)
		{
			lock (m_set) return m_set.Remove(argItem);
		}

		public virtual void Clear()
		{
			lock (m_set) m_set.Clear();
		}

		public bool Contains(T argItem)
		{
			lock (m_set) return m_set.Contains(argItem);
		}

		public HashSet<T> ToHashSetCopy()
		{
			lock (m_set) return new HashSet<T>(m_set);
		}

		/// <summary>
		/// The foreach walks a copy taken under the lock, so changes made meanwhile neither show up
		/// nor throw.
		/// </summary>
		public IEnumerator<T> GetEnumerator() => ToHashSetCopy().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private readonly HashSet<T> m_set = new HashSet<T>();
	}
}
