/*
 * Delivers set values to a handler from a System.Threading.Timer, coalescing values that arrive
 * before the handler runs. SetValue stores the latest value and raises an atomic flag. Only the
 * call that raises the flag from clear arms the timer to fire at once and then every m_interval
 * ms. Each tick clears the flag and delivers the stored value, or stops the timer when nothing is
 * pending. Dispose waits for callbacks, then delivers a value still pending.
 */
using System;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.DelayedUpdates
{
    public sealed class TimeThrottledValue<T> : IDisposable
    {
        private const int c_requestValueChange      = 1;
        private const int c_doNotRequestValueChange = 0;

        private                readonly  Action<T>     m_valueChangedHandler;
        private                readonly  int           m_interval;
        private                readonly  Timer         m_timer;
        private                           T             m_pendingValueToSet;
        private                           int           m_requestValueChangeLocation;
        private                           bool          m_isDisposed;

        public TimeThrottledValue([NotNull] Action<T> argValueChangedHandler, int argMillisecondInterval)
        {
            m_valueChangedHandler = argValueChangedHandler;
            m_interval            = argMillisecondInterval;
            m_timer               = new Timer(TimerEllapsedCallback);
        }

        public void Dispose()
        {
            if (m_isDisposed)
                return;

            // Dispose(WaitHandle) signals the handle once queued callbacks have finished, so no
            // tick overlaps the final delivery below.
            using (var waitHandle = new ManualResetEvent(false))
            {
                m_timer.Dispose(waitHandle);
                waitHandle.WaitOne();
            }

            if (Interlocked.Exchange(ref m_requestValueChangeLocation, c_doNotRequestValueChange) == c_requestValueChange)
                m_valueChangedHandler(m_pendingValueToSet);

            m_isDisposed = true;
        }

        public void SetValue(T argValue)
        {
            m_pendingValueToSet = argValue;

            // Example: SetValue(1) then SetValue(2) before the tick runs; only the first exchange
            // sees 0 and arms the timer, and the tick delivers 2.
            if (Interlocked.Exchange(ref m_requestValueChangeLocation, c_requestValueChange) == c_doNotRequestValueChange)
                m_timer.Change(0, m_interval);
        }

        private void TimerEllapsedCallback(object argState)
        {
            if (Interlocked.Exchange(ref m_requestValueChangeLocation, c_doNotRequestValueChange) == c_requestValueChange)
            {
                m_valueChangedHandler(m_pendingValueToSet);
            }
            else
            {
                m_timer.Change(Timeout.Infinite, Timeout.Infinite);

                // A value that arrived after the check above must not wait behind a stopped timer.
                if (Volatile.Read(ref m_requestValueChangeLocation) == c_requestValueChange)
                    m_timer.Change(0, m_interval);
            }
        }
    }
}
