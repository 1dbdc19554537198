/*
 * Holds a Monitor lock on the given object from construction until Dispose, so a using block works
 * like a lock statement.
 */
using System;
using System.Threading;

namespace ALLATO.Framework.Threading
{
    public class SimpleDisposableLock : IDisposable
    {
        private readonly object m_obj;

        public SimpleDisposableLock(object argObj)
        {
            m_obj = argObj;
            Monitor.Enter(m_obj);
        }

        public void Dispose()
        {
            // Dispose must run once and on the thread that entered the lock, because Monitor.Exit
            // throws when the calling thread does not own it.
            Monitor.Exit(m_obj);
        }
    }
}
