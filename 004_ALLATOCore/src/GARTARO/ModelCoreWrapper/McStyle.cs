namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A style as the model keeps it: its adjustment values, its local adjustment layers with their
    /// mask descriptors (lined up by layer index), and the smart adjustments, AI crop and colour
    /// grading a preset may carry.
    /// </summary>
    public class McStyle
    {
        private McVariantLayer m_adjustments = new McVariantLayer();
        private McLocalAdjustmentsList m_localAdjustments = new McLocalAdjustmentsList();
        private McMaskDescriptorList m_maskDescriptors = new McMaskDescriptorList();
        private McSmartAdjustments m_smartAdjustments;
        private McAICropReference m_aiCropReference;
        private McAIColorGradingReference m_aiColorGradingReference;

        public McVariantLayer GetAdjustmentsValues() => m_adjustments;
        public void SetAdjustmentsValues(McVariantLayer argValue) => m_adjustments = argValue ?? new McVariantLayer();

        public McLocalAdjustmentsList GetLALayers() => m_localAdjustments;
        public void SetLALayers(McLocalAdjustmentsList argValue) => m_localAdjustments = argValue ?? new McLocalAdjustmentsList();

        public McMaskDescriptorList GetMaskDescriptors() => m_maskDescriptors;
        public void SetMaskDescriptors(McMaskDescriptorList argValue) => m_maskDescriptors = argValue ?? new McMaskDescriptorList();

        /// <summary>
        /// Null when the style has none; the same holds for the two references below.
        /// </summary>
        public McSmartAdjustments GetSmartAdjustments() => m_smartAdjustments;
        public void SetSmartAdjustments(McSmartAdjustments argValue) => m_smartAdjustments = argValue;

        public McAICropReference GetAICropReference() => m_aiCropReference;
        public void SetAICropReference(McAICropReference argValue) => m_aiCropReference = argValue;

        public McAIColorGradingReference GetAIColorGradingReference() => m_aiColorGradingReference;
        public void SetAIColorGradeReference(McAIColorGradingReference argValue) => m_aiColorGradingReference = argValue;
    }
}
