// Stand-in for the AI engine's wrapper (GARTARO.MC2AIWrapper) that levels an image: the trained
// model behind it cannot be had here. It takes what the caller hands it and answers that the
// analysis is unsupported, so the caller reports that no angle was found.
using System;
using ImgCore;

namespace GARTARO.MC2AIWrapper
{
    public sealed class AutoRotation : IDisposable
    {
        private bool m_disposed;

        /// <summary>
        /// The working colour space the analysis reads the image in.
        /// </summary>
        public AutoRotation(string argSrgbProfilePath)
        {
            SrgbProfilePath = argSrgbProfilePath;
        }

        public string SrgbProfilePath { get; }

        /// <summary>
        /// Returns an engine result code; the angle is set only with an OK result.
        /// </summary>
        public int CalculateAutoRotationAngleAdjustment(object argImageSettings, object argVariantSettings, IntPtr argImageHandle,
                                                        string argProxyPath, string argColorProfilePath, string argFilmCurvePath,
                                                        out float argAngle)
        {
            if (m_disposed)
                throw new ObjectDisposedException(nameof(AutoRotation));

            argAngle = 0f;
            return (int)IC_Result.resUnsupported;
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }
}
