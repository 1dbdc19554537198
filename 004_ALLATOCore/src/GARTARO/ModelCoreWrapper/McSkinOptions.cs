/*
 * Holds eight independent on/off flags for skin mask parts, each read and written only through its
 * own Get/Set pair; no flag depends on another, and a new instance has all of them false.
 */
using Newtonsoft.Json;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Which parts of a person a skin mask covers. Every part is off until it is set.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class McSkinOptions
    {
        /// <summary>
        /// Json.NET serializes these private fields, not the methods, so each field name is its
        /// JSON key: renaming one changes the stored form, and a key missing on read leaves that
        /// part false.
        /// </summary>
        private bool m_body;
        private bool m_face;
        private bool m_irisAndPupil;
        private bool m_sclera;
        private bool m_eyebrows;
        private bool m_lips;
        private bool m_hair;
        private bool m_clothes;

        public bool GetBody() => m_body;
        public void SetBody(bool argValue) => m_body = argValue;

        public bool GetFace() => m_face;
        public void SetFace(bool argValue) => m_face = argValue;

        public bool GetIrisAndPupil() => m_irisAndPupil;
        public void SetIrisAndPupil(bool argValue) => m_irisAndPupil = argValue;

        public bool GetSclera() => m_sclera;
        public void SetSclera(bool argValue) => m_sclera = argValue;

        public bool GetEyebrows() => m_eyebrows;
        public void SetEyebrows(bool argValue) => m_eyebrows = argValue;

        public bool GetLips() => m_lips;
        public void SetLips(bool argValue) => m_lips = argValue;

        public bool GetHair() => m_hair;
        public void SetHair(bool argValue) => m_hair = argValue;

        public bool GetClothes() => m_clothes;
        public void SetClothes(bool argValue) => m_clothes = argValue;
    }
}
