namespace ALLATO.Common.OpenCore
{
    public partial class ColorCorrection
    {
        /// <summary>
        /// A copy of argSource with the given source colour, hue or saturation ends in place of its
        /// own; everything else is kept.
        /// </summary>
        public ColorCorrection(ColorCorrection argSource, MultiColor argNewSrcColor = null,
            float? argHueLow = null, float? argHueHigh = null, float? argSatLow = null, float? argSatHigh = null)
            : this(argNewSrcColor ?? argSource.SrcColor,
            argSource.Type,
            argSource.IsLocal,
            argSource.IsEnabled,
            argHueHigh ?? argSource.HueHigh, argHueLow ?? argSource.HueLow, argSatHigh ?? argSource.SatHigh, argSatLow ?? argSource.SatLow,
            argSource.Smoothness, argSource.Homogeneity,
            argSource.m_correction.m_hueRotation, argSource.m_correction.m_lightnessChange, argSource.m_correction.m_saturationChange,
            argSource.IsInverted)
        {
        }
    }
}
