using System;

namespace ALLATO.Common
{

	// ThreadSafeCachedValue<T> is a container of data with the following properties:
	// * accessible from multiple threads
	// * cached after obtaining once, similarly to lazy initialization
	// * computed using a factory function
	// * can be reset (invalidated)
	public class ThreadSafeCachedValue<T>
	{
		/// <summary>
		/// The function runs under the lock on the first read and after each Invalidate. It is
		/// never run at construction.
		/// </summary>
		public ThreadSafeCachedValue(Func<T> refreshFunction)
		{
			m_RefreshFunction = refreshFunction;
		}

		// Invalidates the cache, thus making it necessary to recompute the data next time a thread attempts to access it.

		public void Invalidate()
		{
			lock (lockObject)
			{
				m_CacheInvalid = true;
			}
		}

		// Gets (and if not cached or invalidated, also computes) the data.

		public virtual T Value
		{
			get
			{
				lock (lockObject)
				{
					// Because the factory runs inside the lock, concurrent readers wait and the
					// factory is never run twice at once. A factory that throws leaves the cache
					// invalid, so the next read retries.
					if (m_CacheInvalid)
					{
						m_Value = m_RefreshFunction.Invoke();
						m_CacheInvalid = false;
					}
					return m_Value;
				}
			}
		}

		// stores the cached data

		private T m_Value;

		// the factory function

		readonly Func<T> m_RefreshFunction;

		// controls the cache invalidation

		private volatile bool m_CacheInvalid = true;

		// provides atomic access to Value, implemented as object for lock(). Marked as protected so you can use it for other locking as well.
		protected readonly object  lockObject = new object();
	}

}
