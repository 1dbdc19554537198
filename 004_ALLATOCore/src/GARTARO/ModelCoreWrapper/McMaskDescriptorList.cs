using System.Collections.Generic;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The submask descriptors of a style's local adjustment layers: entry i belongs to layer i.
    /// </summary>
    public class McMaskDescriptorList
    {
        private readonly List<McMaskDescriptor[]> m_descriptors = new List<McMaskDescriptor[]>();

        public int Length()
        {
            return m_descriptors.Count;
        }

        public void InsertDescriptors(int argLayerIndex, McMaskDescriptor[] argDescriptors)
        {
            m_descriptors.Insert(argLayerIndex, argDescriptors ?? new McMaskDescriptor[0]);
        }

        /// <summary>
        /// A layer with no entry has no descriptors.
        /// </summary>
        public McMaskDescriptor[] GetMcMaskDescriptors(int argLayerIndex)
        {
            return argLayerIndex >= 0 && argLayerIndex < m_descriptors.Count
                       ? m_descriptors[argLayerIndex]
                       : new McMaskDescriptor[0];
        }
    }
}
