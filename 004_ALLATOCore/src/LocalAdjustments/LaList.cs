/*
 * Holds local adjustments layers in a managed list paired with an McLocalAdjustmentsList, so that
 * each position refers to the same layer in both. Insert and RemoveAt change the managed list
 * first, then the paired list at the same index. Count, IndexOf, indexing and enumeration read
 * only the managed list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments;

internal class LaList : IEnumerable<CoreLocalAdjustmentsLayer>
{
    [NotNull]
    internal McLocalAdjustmentsList McList
    {
        get { return m_mcList; }
    }

    public void Insert(int argIndex, CoreLocalAdjustmentsLayer argLayer)
    {
        m_layers.Insert(argIndex, argLayer);
        // The paired list stores the layer's McDictionary at this index.
        McList.InsertLayer(argIndex, argLayer.McDictionary);
    }

    public void RemoveAt(int argIndex)
    {
        m_layers.RemoveAt(argIndex);
        McList.DeleteLayer(argIndex);
    }

    public int IndexOf(CoreLocalAdjustmentsLayer argLayer)
    {
        return m_layers.IndexOf(argLayer);
    }

    IEnumerator<CoreLocalAdjustmentsLayer> IEnumerable<CoreLocalAdjustmentsLayer>.GetEnumerator()
    {
        return m_layers.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return m_layers.GetEnumerator();
    }

    public int Count
    {
        get { return m_layers.Count; }
    }

    public CoreLocalAdjustmentsLayer this[int argIndex]
    {
        get { return m_layers[argIndex]; }
    }

    [NotNull]
    private readonly List<CoreLocalAdjustmentsLayer> m_layers = [];

    [NotNull]
    private readonly McLocalAdjustmentsList m_mcList = new();
}
