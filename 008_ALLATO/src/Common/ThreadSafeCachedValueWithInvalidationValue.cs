using System;

namespace ALLATO.Common
{
	//Sometimes you want the threadsafecachedvalue to refresh if the value becomes null. This class offers that functionality.

	public class ThreadSafeCachedValueWithInvalidationValue<T> : ThreadSafeCachedValue<T>
	{
		/// <summary>
		/// Any computed value equal to invalidationValue, for example null, is still returned once
		/// but forces a recompute on the next read.
		/// </summary>
		public ThreadSafeCachedValueWithInvalidationValue (Func<T> refreshFunction, T invalidationValue) : base(refreshFunction)
		{
			mInvalidationValue = invalidationValue;
		}

		public override T Value
		{
			get
			{
				var v = base.Value;
				// Equals, not ==, so that unconstrained T and null compare correctly.
				if (Equals(v, mInvalidationValue)) Invalidate();
				return v;
			}
		}

		private T mInvalidationValue;
	}

	// Use only in cases where you have to have the latest results.

	public class ThreadSafeCachedValueRefreshedOverTime<T> : ThreadSafeCachedValue<T>
	{
		/// <summary>
		/// The value is recomputed on the first read after each interval. mLastRefresh starts at
		/// year 1, so the first read always refreshes.
		/// </summary>
		public ThreadSafeCachedValueRefreshedOverTime(Func<T> refreshFunction, TimeSpan refreshInterval) : base(refreshFunction)
		{
			mRefreshInterval = refreshInterval;
		}

		public override T Value
		{
			get
			{
				// Locking lockObject here is reentrant with the base getter's lock, so the
				// check-and-refresh is atomic.
				lock (lockObject)
				{
					// Local time is used, so clock changes can shorten or lengthen the interval.
					var now = DateTime.Now;
					if (now - mLastRefresh > mRefreshInterval)
					{
						Invalidate();
						mLastRefresh = now;
					}
					return base.Value;
				}
			}
		}

		private TimeSpan mRefreshInterval;
		private DateTime mLastRefresh = new DateTime(0);
	}

}
