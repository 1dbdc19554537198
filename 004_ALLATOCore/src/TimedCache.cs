/*
 * Caches key/value pairs and drops entries that go a full timer interval without a lookup. On each
 * tick, entries not read since the previous tick are removed, and the used flag is cleared on the
 * rest, so an entry stays only while it is read at least once per interval. All dictionary access
 * is under one lock, because the timer can fire on another thread than the callers. Without a
 * timespan there is no timer and nothing is evicted. Dispose stops the timer and empties the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ALLATO.Core;

/// <summary>
/// Cache that only keeps items in it for a given amount of time.
/// </summary>
/// <typeparam name="TK">key type</typeparam>
/// <typeparam name="T">value type</typeparam>
public class TimedCache<TK, T> : IDisposable
{
    public TimedCache(TimeSpan argTimeSpan)
    {
        m_timer                =  new Timer(argTimeSpan.TotalMilliseconds);
        m_timer.Elapsed        += M_timer_Elapsed;
        m_timer.Start();
    }

    public TimedCache()
    {
        // no timer, so nothing will be removed
    }

    private readonly Timer m_timer;

    private void M_timer_Elapsed(object argSender, ElapsedEventArgs argE) => DeleteOld();

    private bool m_disposed;

    private readonly Dictionary<TK, Entry<T>> m_dict    = [];
    private readonly object                            m_lockObj = new();

    public bool TryGet(TK argKey, out T argRet)
    {
        lock (m_lockObj)
        {
            if (!m_dict.TryGetValue(argKey, out Entry<T>? entry))
            {
                argRet = default!;

                return false;
            }

            argRet         = entry.Element;
            // Marks the entry as read, so the next DeleteOld pass keeps it and then resets the
            // flag.
            entry.WasUsed = true;

            return true;
        }
    }

    public void Add(TK argKey, T argEl)
    {
        lock (m_lockObj)
        {
            Entry<T> entry = new(argEl);
            m_dict[argKey] = entry;
        }
    }

    private void DeleteOld()
    {
        lock (m_lockObj)
        {
            // Iterates over a copy, because removing from the dictionary while enumerating it
            // directly would throw.
            foreach (KeyValuePair<TK, Entry<T>> kvp in m_dict.ToList<KeyValuePair<TK, Entry<T>>>())
            {
                if (!kvp.Value.WasUsed)
                {
                    m_dict.Remove(kvp.Key);
                }
                else
                {
                    kvp.Value.WasUsed = false;
                }
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool argDisposing)
    {
        if (!argDisposing || m_disposed)
        {
            return;
        }

        // The parameterless constructor leaves the timer null, so in that case there is nothing to
        // stop.
        if (m_timer is not null)
        {
            m_timer.Stop();
            m_timer.Elapsed -= M_timer_Elapsed;
            m_timer.Dispose();
        }

        lock (m_lockObj)
        {
            m_dict.Clear();
        }

        m_disposed = true;
    }
}
