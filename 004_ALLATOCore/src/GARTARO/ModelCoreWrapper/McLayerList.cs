using System.Collections.Generic;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// An ordered list of layer dictionaries of a variant (local adjustments, retouching, styles).
    /// The list holds the layers themselves, so a change made through a layer shows in the list.
    /// </summary>
    public abstract class McLayerList<TLayer> where TLayer : McDictionary
    {
        private readonly List<TLayer> m_layers = new List<TLayer>();

        protected McLayerList()
        {
        }

        /// <summary>
        /// A list holding copies of the layers of argSource.
        /// </summary>
        protected McLayerList(McLayerList<TLayer> argSource)
        {
            foreach (var layer in argSource.m_layers)
            {
                m_layers.Add(CopyLayer(layer));
            }
        }

        public int Length()
        {
            return m_layers.Count;
        }

        public TLayer GetItem(int argIndex)
        {
            return m_layers[argIndex];
        }

        public void InsertLayer(int argIndex, TLayer argLayer)
        {
            m_layers.Insert(argIndex, argLayer);
        }

        public void DeleteLayer(int argIndex)
        {
            m_layers.RemoveAt(argIndex);
        }

        protected abstract TLayer CopyLayer(TLayer argLayer);
    }

    public class McLocalAdjustmentsList : McLayerList<McLocalAdjustmentsLayer>
    {
        public McLocalAdjustmentsList()
        {
        }

        public McLocalAdjustmentsList(McLocalAdjustmentsList argSource)
            : base(argSource)
        {
        }

        /// <summary>
        /// The layer must be a local adjustment layer's dictionary; any other throws.
        /// </summary>
        public void InsertLayer(int argIndex, IMcDictionary argLayer)
        {
            base.InsertLayer(argIndex, (McLocalAdjustmentsLayer)argLayer);
        }

        public McLocalAdjustmentsList DeepCopy()
        {
            return new McLocalAdjustmentsList(this);
        }

        protected override McLocalAdjustmentsLayer CopyLayer(McLocalAdjustmentsLayer argLayer)
        {
            return argLayer.DeepCopy();
        }
    }

    public class McRetouchingLayerList : McLayerList<McRetouchingLayer>
    {
        public McRetouchingLayerList()
        {
        }

        public McRetouchingLayerList(McRetouchingLayerList argSource)
            : base(argSource)
        {
        }

        public McRetouchingLayerList DeepCopy()
        {
            return new McRetouchingLayerList(this);
        }

        protected override McRetouchingLayer CopyLayer(McRetouchingLayer argLayer)
        {
            return argLayer.DeepCopy();
        }
    }

    /// <summary>
    /// The style stack of a variant: each style's adjustment values.
    /// </summary>
    public class McStyleList : McLayerList<McVariantLayer>
    {
        public McStyleList()
        {
        }

        public McStyleList(McStyleList argSource)
            : base(argSource)
        {
        }

        public McStyleList DeepCopy()
        {
            return new McStyleList(this);
        }

        protected override McVariantLayer CopyLayer(McVariantLayer argLayer)
        {
            return argLayer.DeepCopy();
        }
    }
}
