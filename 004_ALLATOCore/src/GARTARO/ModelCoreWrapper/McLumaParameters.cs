using Newtonsoft.Json;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The luminosity range of a luma mask: low and high range with their falloffs, the radius and
    /// sensitivity of its refinement and whether it is inverted.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class McLumaParameters
    {
        private float m_rangeLow;
        private float m_falloffLow;
        private float m_rangeHigh;
        private float m_falloffHigh;
        private float m_radius;
        private float m_sensitivity;
        private bool m_invert;

        public float GetRangeLow() => m_rangeLow;
        public void SetRangeLow(float argValue) => m_rangeLow = argValue;

        public float GetFalloffLow() => m_falloffLow;
        public void SetFalloffLow(float argValue) => m_falloffLow = argValue;

        public float GetRangeHigh() => m_rangeHigh;
        public void SetRangeHigh(float argValue) => m_rangeHigh = argValue;

        public float GetFalloffHigh() => m_falloffHigh;
        public void SetFalloffHigh(float argValue) => m_falloffHigh = argValue;

        public float GetRadius() => m_radius;
        public void SetRadius(float argValue) => m_radius = argValue;

        public float GetSensitivity() => m_sensitivity;
        public void SetSensitivity(float argValue) => m_sensitivity = argValue;

        public bool GetInvert() => m_invert;
        public void SetInvert(bool argValue) => m_invert = argValue;
    }
}
