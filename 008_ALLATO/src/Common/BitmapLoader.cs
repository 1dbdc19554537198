/*
 * Fixes an ICC profile path and a maximum pixel count at construction and passes both, with each
 * requested path, to BitmapHelper, so IBitmapLoader callers supply only the file.
 */
using System.Windows.Media.Imaging;
using ALLATO.Framework;
using ALLATO.Framework.Drawing;

namespace ALLATO.Common
{
    public class BitmapLoader : IBitmapLoader
    {
        private string m_iccPath;
        private int m_maxPixelCount;

        public BitmapLoader(string argIccPath, int argMaxPixelCount)
        {
            m_iccPath = argIccPath;
            m_maxPixelCount = argMaxPixelCount;
        }

        public BitmapSource LoadImageAndConvertToColorSpace(string argPath)
        {
            return BitmapHelper.LoadImageAndConvertToColorSpace(argPath, m_iccPath, m_maxPixelCount);
        }
    }
}
