/*
 * Keeps a managed list of CoreRetouchingLayer and a parallel McRetouchingLayerList in step. Each
 * insert and removal is applied to both lists at the same index, so positions match. Reads, Count
 * and enumeration use only the managed list.
 */
using System.Collections;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching;

public class RetLayerList : IEnumerable<CoreRetouchingLayer>
{
    internal McRetouchingLayerList McList => m_mcList;

    public void Insert(int argIndex, CoreRetouchingLayer argLayer)
    {
        m_layers.Insert(argIndex, argLayer);
        // Both lists take the same index, so index i in the managed list and in McList refer to
        // the same layer.
        McList.InsertLayer(argIndex, (McRetouchingLayer)argLayer.McDictionary);
    }

    public void RemoveAt(int argIndex)
    {
        m_layers.RemoveAt(argIndex);
        McList.DeleteLayer(argIndex);
    }

    public int IndexOf(CoreRetouchingLayer argLayer)
    {
        return m_layers.IndexOf(argLayer);
    }

    IEnumerator<CoreRetouchingLayer> IEnumerable<CoreRetouchingLayer>.GetEnumerator()
    {
        return m_layers.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return m_layers.GetEnumerator();
    }

    public int Count => m_layers.Count;

    public CoreRetouchingLayer this[int argIndex] => m_layers[argIndex];

    private readonly List<CoreRetouchingLayer> m_layers = new();

    private readonly McRetouchingLayerList m_mcList = new();
}
