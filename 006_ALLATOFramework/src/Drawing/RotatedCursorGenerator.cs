using ALLATO.Framework.Mathematics;
using ALLATO.Framework.Windows;
using GARTARO.ResharperAnnotations;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Input;
using System.Windows.Interop;

namespace ALLATO.Framework.Drawing
{
    public class RotatedCursorGenerator
    {
        /// <summary>
        /// Max resolution of a cursor image 256x256
        /// </summary>
        [NotNull] private readonly Bitmap m_unrotatedCursorMaxResolution;
        private readonly Size m_cursorSize;

        public RotatedCursorGenerator([NotNull] Bitmap argUnrotatedCursorMaxResolution, Size argCursorSizeAt96Dpi)
        {
            m_unrotatedCursorMaxResolution = argUnrotatedCursorMaxResolution;
            m_cursorSize = argCursorSizeAt96Dpi;
        }

        /// <summary>
        /// Generates rotated cursor. The rotated (and scaled) image is centered within the canvas so no clipping occurs. 
        /// </summary>
        /// <param name="argAngleInDegrees">Angle in degrees</param>
        /// <param name="argDpiScalingFactor">When your image is 32x32 px and DPI is 192 (200%), than your original 32x32 will be in effect a 64x64 image</param>
        /// <returns>Rotated cursor in WPF image format, centered.</returns>
        public Cursor Generate(float argAngleInDegrees, double argDpiScalingFactor)
        {
            return Generate(new AngleInDegrees(argAngleInDegrees), argDpiScalingFactor);
        }

        public Cursor Generate(AngleInDegrees argAngleInDegrees, double argDpiScalingFactor)
        {
            ColorCursor result = GenerateAsWinformsCursor(argAngleInDegrees, argDpiScalingFactor);
            return CursorInteropHelper.Create(result);
        }

        /// <summary>
        /// Generates rotated cursor. The rotated (and scaled) image is centered within the canvas so no clipping occurs. 
        /// </summary>
        /// <param name="argAngleInDegrees">Angle in degrees</param>
        /// <param name="argDpiScalingFactor">When your image is 32x32 px and DPI is 192 (200%), than your original 32x32 will be in effect a 64x64 image</param>
        /// <returns>Rotated cursor in Winforms image format.</returns>
        public ColorCursor GenerateAsWinformsCursor(float argAngleInDegrees, double argDpiScalingFactor)
        {
            return GenerateAsWinformsCursor(new AngleInDegrees(argAngleInDegrees), argDpiScalingFactor);
        }

        /// <summary>
        /// Generates rotated cursor. The rotated (and scaled) image is centered within the canvas so no clipping occurs. 
        /// </summary>
        /// <param name="argAngleInDegrees">Angle in degrees</param>
        /// <param name="argDpiScalingFactor">When your image is 32x32 px and DPI is 192 (200%), than your original 32x32 will be in effect a 64x64 image</param>
        /// <returns>Rotated cursor in Winforms image format.</returns>
        public ColorCursor GenerateAsWinformsCursor(AngleInDegrees argAngleInDegrees, double argDpiScalingFactor)
        {
            // Truncation toward zero means fractional sizes round down; for example, 32 at a
            // factor of 1.25 gives 40, and at 1.3 gives 41 instead of 41.6. A result of 0 makes
            // the Bitmap constructor throw.
            int scaledWidth = (int) (m_cursorSize.Width * argDpiScalingFactor);
            int scaledHeight = (int) (m_cursorSize.Height * argDpiScalingFactor);

            using (var bmp = new Bitmap(scaledWidth, scaledHeight))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Translate, rotate, translate back turns the drawing about the canvas centre
                    // rather than its top-left corner.
                    g.TranslateTransform(bmp.Width / 2f, bmp.Height / 2f);
                    // The angle is negated because GDI+ rotates clockwise in its y-down space.
                    g.RotateTransform((float)(-argAngleInDegrees.Value));
                    g.TranslateTransform(-bmp.Width / 2f, -bmp.Height / 2f);
                    // http://stackoverflow.com/questions/15822254/high-quality-downsampling-of-bitmaps
                    // http://stackoverflow.com/questions/6781110/high-quality-image-resizing-in-net-c-sharp
                    GraphicsUnit graphicsUnit = GraphicsUnit.Pixel;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // The full max-resolution source is scaled into the whole canvas in one
                    // high-quality step; corners that rotate past the square canvas edge are cut
                    // off.
                    g.DrawImage(m_unrotatedCursorMaxResolution, bmp.GetBounds(ref graphicsUnit),
                        m_unrotatedCursorMaxResolution.GetBounds(ref graphicsUnit), GraphicsUnit.Pixel);
                }

                // The cursor is built while bmp is still alive, because the using block disposes
                // the bitmap on return.
                return new ColorCursor(bmp);
            }
        }
    }
}
