/*
 * Holds the colour grading settings of a match-look reference as plain fields: one byte array of
 * thumbnails, a flag for each adjustment it may transfer, and a float impact. Newtonsoft.Json
 * serializes it field by field because of MemberSerialization.Fields, so the private field names
 * are the JSON keys and the Get/Set pairs play no part in it. The setters only store their
 * argument; none checks a range or reports a change.
 */
using Newtonsoft.Json;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The colour grading a match-look preset carries: its reference thumbnails (an encoded
    /// multi-frame image), which adjustments it transfers, and its impact.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class McAIColorGradingReference
    {
        /// <summary>
        /// Starts as an empty array rather than null, and SetBitmaps turns null into a new empty
        /// one, so after construction or a set GetBitmaps can be read for Length without a null
        /// check.
        /// </summary>
        private byte[] m_bitmaps = new byte[0];
        /// <summary>
        /// Each flag starts false, so a freshly made reference transfers no adjustment until its
        /// flag is set.
        /// </summary>
        private bool m_basicColorEdits;
        private bool m_blackAndWhite;
        private bool m_brightness;
        private bool m_colorBalanceHMS;
        private bool m_colorBalanceMaster;
        private bool m_colorChannelCurves;
        private bool m_contrast;
        private bool m_exposure;
        private bool m_hdrHighlightShadow;
        private bool m_hdrWhiteBlack;
        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        private float m_impact;
        private bool m_lumaCurve;
        private bool m_saturation;
        private bool m_targetLevels;
        private bool m_whitebalance;

        public byte[] GetBitmaps() => m_bitmaps;
        /// <summary>
        /// Keeps the caller's array itself, not a copy, so changing that array afterwards changes
        /// this reference's thumbnails too.
        /// </summary>
        public void SetBitmaps(byte[] argValue) => m_bitmaps = argValue ?? new byte[0];

        public bool GetBasicColorEdits() => m_basicColorEdits;
        public void SetBasicColorEdits(bool argValue) => m_basicColorEdits = argValue;

        public bool GetBlackAndWhite() => m_blackAndWhite;
        public void SetBlackAndWhite(bool argValue) => m_blackAndWhite = argValue;

        public bool GetBrightness() => m_brightness;
        public void SetBrightness(bool argValue) => m_brightness = argValue;

        public bool GetColorBalanceHMS() => m_colorBalanceHMS;
        public void SetColorBalanceHMS(bool argValue) => m_colorBalanceHMS = argValue;

        public bool GetColorBalanceMaster() => m_colorBalanceMaster;
        public void SetColorBalanceMaster(bool argValue) => m_colorBalanceMaster = argValue;

        public bool GetColorChannelCurves() => m_colorChannelCurves;
        public void SetColorChannelCurves(bool argValue) => m_colorChannelCurves = argValue;

        public bool GetContrast() => m_contrast;
        public void SetContrast(bool argValue) => m_contrast = argValue;

        public bool GetExposure() => m_exposure;
        public void SetExposure(bool argValue) => m_exposure = argValue;

        public bool GetHDRHighlightShadow() => m_hdrHighlightShadow;
        public void SetHDRHighlightShadow(bool argValue) => m_hdrHighlightShadow = argValue;

        public bool GetHDRWhiteBlack() => m_hdrWhiteBlack;
        public void SetHDRWhiteBlack(bool argValue) => m_hdrWhiteBlack = argValue;

        public float GetImpact() => m_impact;
        public void SetImpact(float argValue) => m_impact = argValue;

        public bool GetLumaCurve() => m_lumaCurve;
        public void SetLumaCurve(bool argValue) => m_lumaCurve = argValue;

        public bool GetSaturation() => m_saturation;
        public void SetSaturation(bool argValue) => m_saturation = argValue;

        public bool GetTargetLevels() => m_targetLevels;
        public void SetTargetLevels(bool argValue) => m_targetLevels = argValue;

        public bool GetWhitebalance() => m_whitebalance;
        public void SetWhitebalance(bool argValue) => m_whitebalance = argValue;
    }
}
