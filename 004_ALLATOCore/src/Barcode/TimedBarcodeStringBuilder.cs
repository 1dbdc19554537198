// Missing part: the key collector that TimedBarcodeStringBuilderFactory creates, written from the factory and
// IBarcodeStringBuilder.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using ALLATO.Core.Barcode.Interfaces;

namespace ALLATO.Core.Barcode;

/// <summary>
/// Collects keys into one message as long as each key follows the one before within the maximum
/// inter-character interval; a scanner types that fast, a person does not. When the interval passes
/// without a key, the collected keys are raised as one message on the main thread.
/// </summary>
public class TimedBarcodeStringBuilder : IBarcodeStringBuilder
{
    private readonly Action<Action> m_dispatchToMainThread;
    private readonly TimeSpan m_maximumInterCharInterval;
    private readonly object m_lock = new object();
    private readonly Timer m_timer;
    private List<Key> m_buffer = new List<Key>();
    private bool m_messagePending;

    public TimedBarcodeStringBuilder(Action<Action> argDispatchToMainThread, TimeSpan argMaximumInterCharInterval)
    {
        m_dispatchToMainThread = argDispatchToMainThread;
        m_maximumInterCharInterval = argMaximumInterCharInterval;
        m_timer = new Timer(OnIntervalElapsed, null, Timeout.Infinite, Timeout.Infinite);
    }

    public event Action<IReadOnlyList<Key>> MessageStringFound;

    /// <summary>
    /// True when no key waits to be handed on in a message.
    /// </summary>
    public bool IsBufferFullyProcessed
    {
        get
        {
            lock (m_lock)
            {
                return m_buffer.Count == 0 && !m_messagePending;
            }
        }
    }

    public void Append(Key argChar)
    {
        lock (m_lock)
        {
            m_buffer.Add(argChar);
            m_timer.Change(m_maximumInterCharInterval, Timeout.InfiniteTimeSpan);
        }
    }

    private void OnIntervalElapsed(object argState)
    {
        List<Key> message;
        lock (m_lock)
        {
            if (m_buffer.Count == 0)
            {
                return;
            }

            message = m_buffer;
            m_buffer = new List<Key>();
            m_messagePending = true;
        }

        m_dispatchToMainThread(() =>
        {
            try
            {
                MessageStringFound?.Invoke(message);
            }
            finally
            {
                lock (m_lock)
                {
                    m_messagePending = false;
                }
            }
        });
    }
}
