namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A copy of a variant's settings as the model keeps them, handed between the variant, its undo
    /// actions, its layer collections, styles and sync: the variant layer, the local adjustment and
    /// retouching layers and the style stack. Lists handed to it are copied, so later changes of the
    /// live lists do not reach it.
    /// </summary>
    public sealed class McVariantManagedHandle
    {
        private McLocalAdjustmentsList m_laLayers = new McLocalAdjustmentsList();
        private McRetouchingLayerList m_retLayers = new McRetouchingLayerList();
        private McStyleList m_styles = new McStyleList();

        public McVariantManagedHandle()
            : this(new McVariantLayer())
        {
        }

        public McVariantManagedHandle(McVariantLayer argLayer)
        {
            Layer = argLayer;
        }

        /// <summary>
        /// The variant's own adjustment values.
        /// </summary>
        public McVariantLayer Layer { get; }

        public McLocalAdjustmentsList GetLALayers() => m_laLayers;

        public void SetLALayers(McLocalAdjustmentsList argLayers)
        {
            m_laLayers = argLayers?.DeepCopy() ?? new McLocalAdjustmentsList();
        }

        public McRetouchingLayerList GetRetLayers() => m_retLayers;

        public void SetRetLayers(McRetouchingLayerList argLayers)
        {
            m_retLayers = argLayers?.DeepCopy() ?? new McRetouchingLayerList();
        }

        public McStyleList GetStyles() => m_styles;

        public void SetStyles(McStyleList argStyles)
        {
            m_styles = argStyles?.DeepCopy() ?? new McStyleList();
        }

        public McVariantManagedHandle DeepCopy()
        {
            var copy = new McVariantManagedHandle(Layer.DeepCopy());
            copy.SetLALayers(m_laLayers);
            copy.SetRetLayers(m_retLayers);
            copy.SetStyles(m_styles);
            return copy;
        }
    }
}
