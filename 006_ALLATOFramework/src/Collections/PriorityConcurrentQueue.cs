using System;
using System.Collections.Generic;
using System.Threading;

namespace ALLATO.Framework.Collections
{
	/// <summary>
	/// A producer/consumer queue with priorities 0 (first) to count - 1; items of one priority come
	/// out in the order they were added. Items added without a priority get the last one.
	/// </summary>
	public class PriorityConcurrentQueue<T>
	{
		public PriorityConcurrentQueue(int argNumberOfPriorities)
		{
			m_queues = new Queue<T>[Math.Max(argNumberOfPriorities, 1)];
			for (var i = 0; i < m_queues.Length; i++)
			{
				m_queues[i] = new Queue<T>();
			}
		}

		public int Count
		{
			get { lock (m_queues) return m_count; }
		}

		/// <summary>True once adding is completed and every item has been taken.</summary>
		public bool IsCompleted
		{
			get { lock (m_queues) return m_isAddingCompleted && m_count == 0; }
		}

		/// <summary>False after CompleteAdding; a priority out of range is clamped.</summary>
		public bool TryAdd(T argItem, int argPriority)
		{
			lock (m_queues)
			{
				if (m_isAddingCompleted)
				{
					return false;
				}

				m_queues[Math.Min(Math.Max(argPriority, 0), m_queues.Length - 1)].Enqueue(argItem);
				m_count++;
				Monitor.PulseAll(m_queues);
				return true;
			}
		}

		public bool TryAdd(T argItem) => TryAdd(argItem, m_queues.Length - 1);

		/// <summary>Waits briefly for an item; false when none came or adding is completed and the queue is empty.</summary>
		public bool TryTake(out T argItem)
		{
			lock (m_queues)
			{
				if (m_count == 0 && !m_isAddingCompleted)
				{
					Monitor.Wait(m_queues, c_takeTimeoutMs);
				}

				foreach (var queue in m_queues)
				{
					if (queue.Count > 0)
					{
						argItem = queue.Dequeue();
						m_count--;
						return true;
					}
				}
			}

			argItem = default(T);
			return false;
		}

		public void CompleteAdding()
		{
			lock (m_queues)
			{
				m_isAddingCompleted = true;
				Monitor.PulseAll(m_queues);
			}
		}

		private const int c_takeTimeoutMs = 100;
		private readonly Queue<T>[] m_queues;
		private int m_count;
		private bool m_isAddingCompleted;
	}
}
