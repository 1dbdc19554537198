/*
 * Caches the result of a refresh function and recomputes it lazily, under one lock, on the first
 * read after an invalidation. The base class invalidates only on request. One subclass also
 * invalidates whenever the computed value equals a chosen sentinel, and another invalidates once a
 * time interval has passed.
 */
using System;

namespace ALLATO.Framework.Threading
{
    public class ThreadSafeCachedValue<T>
    {
        /// <summary>
        /// Starts as true so that the first read computes the value.
        /// </summary>
        private volatile bool mCacheInvalid = true;
        private T mValue;
        private readonly Func<T> mRefreshFunction;
        /// <summary>
        /// Protected so that subclasses can hold the same lock across their own check and
        /// base.Value. Monitor is reentrant, so the nested locks in Value and Invalidate do not
        /// deadlock.
        /// </summary>
        protected readonly Object lockObject = new Object();

        public ThreadSafeCachedValue(Func<T> refreshFunction)
        {
            mRefreshFunction = refreshFunction;
        }

        public void Invalidate()
        {
            lock (lockObject)
            {
                mCacheInvalid = true;
            }
        }

        public virtual T Value
        {
            get
            {
                lock (lockObject)
                {
                    if (mCacheInvalid)
                    {
                        // The refresh function runs under the lock, so concurrent readers wait for
                        // it. If it throws, the flag stays set and the next read tries again.
                        mValue = mRefreshFunction();
                        mCacheInvalid = false;
                    }

                    return mValue;
                }
            }
        }
    }

    public class ThreadSafeCachedValueWithInvalidationValue<T> : ThreadSafeCachedValue<T>
    {
        private T mInvalidationValue;

        public ThreadSafeCachedValueWithInvalidationValue(Func<T> refreshFunction, T invalidationValue)
            : base(refreshFunction)
        {
            mInvalidationValue = invalidationValue;
        }

        public override T Value
        {
            get
            {
                var val= base.Value;
                // object.Equals handles null, so with a null sentinel a refresh that returns null
                // is retried on the next read. The sentinel value itself is still returned on this
                // read.
                if (object.Equals(val, mInvalidationValue))
                {
                    Invalidate();
                }

                return val;
            }
        }
    }

    public class ThreadSafeCachedValueRefreshedOverTime<T> : ThreadSafeCachedValue<T>
    {
        private TimeSpan mRefreshInterval;
        /// <summary>
        /// Tick zero ensures the first read refreshes whatever the interval.
        /// </summary>
        private DateTime mLastRefresh = new DateTime(0);

        public ThreadSafeCachedValueRefreshedOverTime(Func<T> refreshFunction, TimeSpan refreshInterval)
            : base(refreshFunction)
        {
            mRefreshInterval = refreshInterval;
        }

        public override T Value
        {
            get
            {
                lock (lockObject)
                {
                    DateTime now = DateTime.Now;
                    // Example with a 5-second interval: after a refresh at time t, a read at t+3s
                    // reuses the value and a read at t+6s recomputes it. A gap of exactly 5s is
                    // not greater than the interval, so the cached value is reused.
                    if (now - mLastRefresh > mRefreshInterval)
                    {
                        Invalidate();
                        mLastRefresh = now;
                    }

                    return base.Value;
                }
            }
        }
    }

}
