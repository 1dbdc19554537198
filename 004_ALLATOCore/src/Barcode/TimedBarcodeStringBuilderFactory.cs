using System;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Barcode.Interfaces;

namespace ALLATO.Core.Barcode;

/// <summary>
/// Factory instance for TimedBarcodeStringBuilder
/// </summary>
public class TimedBarcodeStringBuilderFactory
{
    /// <summary>
    /// Every builder made by this factory shares this dispatch delegate, so input timing callbacks
    /// all land on the same thread.
    /// </summary>
    private readonly Action<Action> m_dispatchToMainThread;
    private readonly TimeSpan m_maximumInterCharInterval;

    /// <summary>
    /// Constructor for TimedBarcodeStringBuilderFactory
    /// </summary>
    /// <param name="argDispatchToMainThread">Dispatch delegate to main thread</param>
    /// <param name="argMaximumInterCharInterval">Maximum inter-character interval</param>
    public TimedBarcodeStringBuilderFactory([NotNull] Action<Action> argDispatchToMainThread,
        TimeSpan argMaximumInterCharInterval)
    {
        // The NotNull annotation is only a hint; a null delegate is stored as is and passed to
        // every builder.
        m_dispatchToMainThread = argDispatchToMainThread;
        m_maximumInterCharInterval = argMaximumInterCharInterval;
    }

    /// <summary>
    /// Create a new TimedBarcodeStringBuilder.
    /// </summary>
    public IBarcodeStringBuilder Create() => new TimedBarcodeStringBuilder(m_dispatchToMainThread, m_maximumInterCharInterval);
}
