using Newtonsoft.Json;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// How a style rebuilds one submask of a local adjustment layer: its type, blend mode, name and
    /// density, and the parameters of gradient, luma and skin masks where it has them.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class McMaskDescriptor
    {
        private MaskType m_maskType;
        private float m_density;
        private int? m_blendMode;
        private string m_submaskName;
        private McLumaParameters m_lumaParameters;
        private McSkinOptions m_skinOptions;

        private bool m_hasLinear;
        private ImmutablePoint m_linearStart;
        private ImmutablePoint m_linearStop;
        private float m_linearMidpoint;

        private bool m_hasRadial;
        private ImmutablePoint m_radialCenter;
        private ImmutablePoint m_radialLocus0;
        private ImmutablePoint m_radialLocus1;
        private float m_radialInnerScale;
        private int m_radialFill;

        public MaskType GetMaskType() => m_maskType;
        public void SetMaskType(MaskType argValue) => m_maskType = argValue;

        public float GetDensity() => m_density;
        public void SetDensity(float argValue) => m_density = argValue;

        /// <summary>
        /// Null until a blend mode is set.
        /// </summary>
        public int? GetBlendMode() => m_blendMode;
        public void SetBlendMode(int argValue) => m_blendMode = argValue;

        public string GetSubmaskName() => m_submaskName;
        public void SetSubmaskName(string argValue) => m_submaskName = argValue;

        public McLumaParameters GetLumaParameters() => m_lumaParameters;
        public void SetLumaParameters(McLumaParameters argValue) => m_lumaParameters = argValue;

        public McSkinOptions GetSkinOptions() => m_skinOptions;
        public void SetSkinOptions(McSkinOptions argValue) => m_skinOptions = argValue;

        public void SetLinearGradientParameters(ImmutablePoint argStart, ImmutablePoint argStop, float argMidpoint)
        {
            m_hasLinear = true;
            m_linearStart = argStart;
            m_linearStop = argStop;
            m_linearMidpoint = argMidpoint;
        }

        /// <summary>
        /// False, leaving the arguments as they are, when no linear gradient is set.
        /// </summary>
        public bool TryGetLinearGradientParameters(ref ImmutablePoint argStart, ref ImmutablePoint argStop, ref float argMidpoint)
        {
            if (!m_hasLinear)
                return false;

            argStart = m_linearStart;
            argStop = m_linearStop;
            argMidpoint = m_linearMidpoint;
            return true;
        }

        public void SetRadialGradientParameters(ImmutablePoint argCenter, ImmutablePoint argLocus0, ImmutablePoint argLocus1, float argInnerScale, int argFill)
        {
            m_hasRadial = true;
            m_radialCenter = argCenter;
            m_radialLocus0 = argLocus0;
            m_radialLocus1 = argLocus1;
            m_radialInnerScale = argInnerScale;
            m_radialFill = argFill;
        }

        /// <summary>
        /// False, leaving the arguments as they are, when no radial gradient is set.
        /// </summary>
        public bool TryGetRadialGradientParameters(ref ImmutablePoint argCenter, ref ImmutablePoint argLocus0, ref ImmutablePoint argLocus1, ref float argInnerScale, ref int argFill)
        {
            if (!m_hasRadial)
                return false;

            argCenter = m_radialCenter;
            argLocus0 = m_radialLocus0;
            argLocus1 = m_radialLocus1;
            argInnerScale = m_radialInnerScale;
            argFill = m_radialFill;
            return true;
        }
    }
}
