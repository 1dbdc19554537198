namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The smart adjustments a style carries: the engine's description of its reference images, kept
    /// as the bytes it was given.
    /// </summary>
    public class McSmartAdjustments
    {
        private readonly byte[] m_description;

        public McSmartAdjustments(byte[] argDescription)
        {
            m_description = argDescription ?? new byte[0];
        }

        public byte[] GetAdjustmentsDescription()
        {
            return m_description;
        }
    }
}
