using System;
using System.Collections.Generic;

using ALLATO.Core.Adjustments.Entries;

namespace ALLATO.Core.Adjustments;

/// <summary>
/// Stores the indices for all layer names that were copied and utilizes these indices in a logic that checks if pasting a
/// layer should create a new one, or replace an existing one.
/// </summary>
internal static class LayerCopyState
{
    
    /// <summary>
    /// Dictionary containing the latest copy/paste index for each unique layer name.
    /// </summary>
    private static readonly Dictionary<string, int> s_layerNameCopyCounters = new Dictionary<string, int>();

    /// <summary>
    /// Gets or sets the current <see cref="LayersCopyBehaviourUserPreference"/> used by the copy/paste logic.
    /// </summary>
    public static LayersCopyBehaviourUserPreference? LayersCopyBehaviour
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the function that returns the current <see cref="LayersCopyBehaviourUserPreference"/> used by the copy/paste logic.
    /// This setter is able to get the <see cref="LayersCopyBehaviourUserPreference"/> value from a context like the user preferences.
    /// </summary>
    public static Func<LayersCopyBehaviourUserPreference>? LayersCopyBehaviourProvider
    {
        get;
        set;
    }

    /// <summary>
    /// Retrieves the index of the last paste of <paramref name="argLayerName" />.
    /// </summary>
    /// <param name="argLayerName">The layer name to retrieve the paste index of.</param>
    /// <returns>Returns the copy/paste index for the given layer. Defaults to 0 if the layer name is not found.</returns>
    public static int GetLayerNameCopyIndex(string argLayerName)
    {
        // A name that was never incremented reads 0.
        return s_layerNameCopyCounters.TryGetValue(argLayerName, out int value)
            ? value
            : 0;
    }

    /// <summary>
    /// Increments <paramref name="argLayerName" />'s associated copy/paste index. If the layer name is not found, a new entry is added.
    /// </summary>
    /// <param name="argLayerName">The layer name whose index to increment.</param>
    public static void IncrementLayerNameCopyIndex(string argLayerName)
    {
        // The first increment stores 1. After two increments of the same name, the index is 2.
        if (s_layerNameCopyCounters.ContainsKey(argLayerName))
        {
            s_layerNameCopyCounters[argLayerName]++;
        }
        else
        {
            s_layerNameCopyCounters[argLayerName] = 1;
        }
    }

    /// <summary>
    /// Resets the layer name copy index map to an empty one.
    /// </summary>
    public static void ResetCounters()
    {
        // After a reset, every layer name reads 0 again.
        s_layerNameCopyCounters.Clear();
    }
}
