using System.Collections.Generic;
using ALLATO.PluginContracts.Serialization;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A settings layer of a variant: the typed values of <see cref="McDictionary"/> and the two
    /// side cars a variant layer carries, its lens cast calibration (LCC) and its input colour
    /// profile (ICC).
    /// </summary>
    public class McVariantLayer : McDictionary
    {
        private McLCCProfile m_lcc;
        private McICCProfile m_icc;

        public McVariantLayer()
        {
        }

        /// <summary>
        /// A copy holding the values and side cars of argSource.
        /// </summary>
        public McVariantLayer(McVariantLayer argSource)
            : base(argSource)
        {
            m_lcc = argSource.m_lcc;
            m_icc = argSource.m_icc;
        }

        /// <summary>
        /// The set ids, the side cars' ids (those the layer's property map gives them) among them.
        /// </summary>
        public override IEnumerable<int> GetSetKeys()
        {
            var keys = new List<int>(base.GetSetKeys());
            if (m_lcc != null) keys.Add((int)EnumMcAdjustmentPropertyName.LCCSideCar);
            if (m_icc != null) keys.Add((int)EnumMcAdjustmentPropertyName.ICCSideCar);
            return keys;
        }

        public McVariantLayer DeepCopy()
        {
            return new McVariantLayer(this);
        }

        public bool TryGetLCC(out McLCCProfile argProfile)
        {
            argProfile = m_lcc;
            return argProfile != null;
        }

        public void SetLCC(McLCCProfile argProfile)
        {
            m_lcc = argProfile;
        }

        public void ResetLCC()
        {
            m_lcc = null;
        }

        public bool HasLCC()
        {
            return m_lcc != null;
        }

        public bool TryGetICC(out McICCProfile argProfile)
        {
            argProfile = m_icc;
            return argProfile != null;
        }

        public void SetICC(McICCProfile argProfile)
        {
            m_icc = argProfile;
        }

        public void ResetICC()
        {
            m_icc = null;
        }

        public bool HasICCId()
        {
            return m_icc != null;
        }
    }
}
