using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	/// <summary>A first-in first-out queue that holds each item once; enqueuing an item already queued does nothing.</summary>
	public class QueueSet<T> : IEnumerable<T>
	{
		public int Count => m_queue.Count;

		/// <summary>False when the item is already queued.</summary>
		public bool Enqueue(T argItem)
		{
			if (!m_set.Add(argItem))
			{
				return false;
			}

			m_queue.Enqueue(argItem);
			return true;
		}

		public T Dequeue()
		{
			var item = m_queue.Dequeue();
			m_set.Remove(item);
			return item;
		}

		public T Peek() => m_queue.Peek();

		public bool Contains(T argItem) => m_set.Contains(argItem);

		public void Clear()
		{
			m_queue.Clear();
			m_set.Clear();
		}

		public T[] ToArray() => m_queue.ToArray();

		public IEnumerator<T> GetEnumerator() => m_queue.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private readonly Queue<T> m_queue = new Queue<T>();
		private readonly HashSet<T> m_set = new HashSet<T>();
	}
}
