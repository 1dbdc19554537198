/*
 * Keeps the items in insertion order in a List and their membership in a HashSet. Every change
 * updates both, so Contains, and IndexOf of an absent item, cost one hash lookup. Add, AddRange
 * and Insert skip an item that is already held.
 */
using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	/// <summary>An ordered list that holds each item once, with a hash lookup for Contains.</summary>
	public class ListSet<T> : IList<T>, IReadOnlyList<T>
	{
		public ListSet()
		{
		}

		public ListSet(IEnumerable<T> argItems)
		{
			// Duplicates in argItems are dropped and the first one is kept, so a, b, a gives a, b.
			AddRange(argItems);
		}

		public int Count => m_list.Count;

		public bool IsReadOnly => false;

		public T this[int argIndex]
		{
			get => m_list[argIndex];
			set
			{
				m_set.Remove(m_list[argIndex]);
				m_list[argIndex] = value;
				m_set.Add(value);
			}
		}

		/// <summary>False when the item is already in the list.</summary>
		public bool Add(T argItem)
		{
			// The set decides: when it already holds the item, the list is left unchanged.
			if (!m_set.Add(argItem))
			{
				return false;
			}

			m_list.Add(argItem);
			return true;
		}

		/// <summary>
		/// The interface Add returns void, so the duplicate result is dropped here.
		/// </summary>
		void ICollection<T>.Add(T argItem) => Add(argItem);

		public void AddRange(IEnumerable<T> argItems)
		{
			foreach (var item in argItems)
			{
				Add(item);
			}
		}

		public void Insert(int argIndex, T argItem)
		{
			// A duplicate is ignored without error, and argIndex is then never checked.
			if (m_set.Add(argItem))
			{
				m_list.Insert(argIndex, argItem);
			}
		}

		/// <summary>
		/// Short-circuit: the list is searched only when the set held the item.
		/// </summary>
		public bool Remove(T argItem) => m_set.Remove(argItem) && m_list.Remove(argItem);

		public void RemoveAt(int argIndex)
		{
			m_set.Remove(m_list[argIndex]);
			m_list.RemoveAt(argIndex);
		}

		public void Clear()
		{
			m_list.Clear();
			m_set.Clear();
		}

		public bool Contains(T argItem) => m_set.Contains(argItem);

		/// <summary>
		/// The hash check returns -1 for an absent item without scanning the list.
		/// </summary>
		public int IndexOf(T argItem) => m_set.Contains(argItem) ? m_list.IndexOf(argItem) : -1;

		public void CopyTo(T[] argArray, int argArrayIndex) => m_list.CopyTo(argArray, argArrayIndex);

		public void CopyTo(int argIndex, T[] argArray, int argArrayIndex, int argCount) => m_list.CopyTo(argIndex, argArray, argArrayIndex, argCount);

		public T[] ToArray() => m_list.ToArray();

		public IEnumerator<T> GetEnumerator() => m_list.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private readonly List<T> m_list = new List<T>();
		private readonly HashSet<T> m_set = new HashSet<T>();
	}
}
