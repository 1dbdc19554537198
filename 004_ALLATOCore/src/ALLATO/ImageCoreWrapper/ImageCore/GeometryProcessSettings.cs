using ALLATO.Common.ImageCore;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.ImageCore
{
    /// <summary>
    /// The geometry of one set of process settings (crop, its scale, keystone, rotation), kept as a
    /// copy of those settings so that the engine's coordinate conversions can be called with them.
    /// </summary>
    public sealed class GeometryProcessSettings
    {
        private IC_ProcessSettings m_processSettings;

        /// <summary>
        /// The settings are copied; later changes to argProcessSettings do not reach this object.
        /// </summary>
        public GeometryProcessSettings(ref IC_ProcessSettings argProcessSettings)
        {
            m_processSettings = argProcessSettings;
        }

        /// <summary>
        /// The copied settings, by reference, as the engine's conversion calls take them.
        /// </summary>
        public ref IC_ProcessSettings ProcessSettings => ref m_processSettings;

        /// <summary>
        /// The crop in raw coordinates, as the settings hold it.
        /// </summary>
        public CropRectangle CropRawConstrained =>
            new CropRectangle(m_processSettings.cropCenterX, m_processSettings.cropCenterY, m_processSettings.cropWidth, m_processSettings.cropHeight);

        public float CropScale => m_processSettings.cropScale;
    }
}
