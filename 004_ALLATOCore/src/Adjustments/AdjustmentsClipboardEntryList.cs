using System.Collections.ObjectModel;
using System.Diagnostics;

using ALLATO.Core.Adjustments.Entries;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments;

/// <summary>
/// A dictionary-like container containing items of type IAdjustmentsClipboardEntry.
/// The key for each item is defined by the entry's name.
/// </summary>
/// <remarks>
/// Duplicate keys are not allowed.
/// </remarks>
[DebuggerDisplay("Entries engine : {" + nameof(ProcessingEngine) + "}, Items : {" + nameof(Count) + "}")]
public class AdjustmentsClipboardEntryList : KeyedCollection<string, AdjustmentsClipboardEntry>
{
    private readonly CoProcessingEngine m_processingEngine;

    /// <summary>
    /// Gets the processing engine associated with the current list of adjustments.
    /// </summary>
    public CoProcessingEngine ProcessingEngine => m_processingEngine;

    /// <summary>
    /// Initializes an instance of AdjustmentsClipboardEntryList.
    /// </summary>
    /// <param name="argEngine">The processing engine.</param>
    public AdjustmentsClipboardEntryList(CoProcessingEngine argEngine)
    {
        // The engine is stored as given and never replaced.
        m_processingEngine = argEngine;
    }

    /// <summary>
    /// Extract the key from the specified element.
    /// </summary>
    /// <param name="argItem">The element from which to extract the key.</param>
    /// <returns>The key for the specified element.</returns>
    protected override string GetKeyForItem(AdjustmentsClipboardEntry argItem)
    {
        // The entry name is the key, so adding a second entry with the same name throws. Keys
        // compare case-sensitively.
        return argItem.Name;
    }
}
