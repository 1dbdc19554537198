/*
 * MultiColor holds one color in two forms at once: RGB in 0..255, and HSV with hue in degrees and
 * saturation and value in 0..100. The missing form is computed once, at construction, through a
 * pluggable IHsvColorConverter. Every factory method ends in FromRGB or FromHSV. These use the
 * shared OpenCoreHsvColorConverter when no converter is passed, then call the private constructor,
 * which clamps all six channels. The To methods export the stored channels to System.Drawing, WPF,
 * image-core and OpenCore color types, rounding or rescaling as each target needs.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = GARTARO.ResharperAnnotations.NotNullAttribute;
using OC_SRGB = ALLATO.Common.OpenCore.OpenCore.OC_SRGB;
using System.Windows.Media;
using ImgCore;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using Color = System.Drawing.Color;

namespace ALLATO.Common.OpenCore {
    public class MultiColor {
        /// <summary>
        /// Adapts ColorHelper, which works with S, V and RGB in 0..1, to this class's scales.
        /// HSVtoRGB(0, 100, 50) passes S=1 and V=0.5 to ColorHelper, and a returned R of 0.5 comes
        /// back as 127.5. Hue passes through unscaled in both directions.
        /// </summary>
        public class ColorHelperHsvColorConverter : IHsvColorConverter {
            public static readonly ColorHelperHsvColorConverter DefaultInstance = new ColorHelperHsvColorConverter();

            public void HSVtoRGB(float argH, float argS, float argV, out float argR, out float argG, out float argB) {
                ColorRGB rgb = ColorHelper.HSVtoRGB(new ColorHSV(argH, argS / 100.0f, argV / 100.0f));
                argR = rgb.R * 255.0f;
                argG = rgb.G * 255.0f;
                argB = rgb.B * 255.0f;
            }

            public void RGBtoHSV(float argR, float argG, float argB, out float argH, out float argS, out float argV) {
                ColorHSV hsv = ColorHelper.RGBtoHSV(new ColorRGB(argR / 255.0f, argG / 255.0f, argB / 255.0f));
                argH = hsv.H;
                argS = hsv.S * 100.0f;
                argV = hsv.V * 100.0f;
            }
        }
        /// <summary>
        /// Forwards arguments to OpenCore's float routines without rescaling. Whatever those
        /// routines return is then clamped by the constructor to the ranges of the properties
        /// below.
        /// </summary>
        public class OpenCoreHsvColorConverter : IHsvColorConverter {

            [NotNull] public static readonly OpenCoreHsvColorConverter DefaultInstance = new OpenCoreHsvColorConverter();

            public void HSVtoRGB(float argH, float argS, float argV, out float argR, out float argG, out float argB) {
                OpenCore.OC_ColorConversion_HSVtoRGBF(argH, argS, argV, out argR, out argG, out argB);
            }

            public void RGBtoHSV(float argR, float argG, float argB, out float argH, out float argS, out float argV) {
                OpenCore.OC_ColorConversion_RGBtoHSVF(argR, argG, argB, out argH, out argS, out argV);   
            }
        }
        /// <summary>
        /// In the ColorHelper adapter, RGB is exchanged in 0..255, S and V in 0..100, and H
        /// unscaled.
        /// </summary>
        public interface IHsvColorConverter {
            void HSVtoRGB(float argH, float argS, float argV,
                            out float argR, out float argG, out float argB);

            void RGBtoHSV(float argR, float argG, float argB,
                          out float argH, out float argS, out float argV);
        }
        
        /// <summary>
        /// All six channels are fixed at construction. They stay mutually consistent only as far as
        /// the converter's conversion and the clamping allow.
        /// </summary>
        private readonly float m_colorB;
        private readonly float m_colorG;
        private readonly float m_colorH;
        private readonly float m_colorR;
        private readonly float m_colorS;
        private readonly float m_colorV;

        private static void WarnAboutClamping(float orgVal) {
            Log.LogLineAndDebugFail("Warning: Clamping occured in MultiColor constructor - val was: " + orgVal + Environment.NewLine + Environment.StackTrace);
        }

        /// <summary>
        /// Each channel is clamped on its own. For FromRGB(300, 0, 0), R is stored as 255, while H,
        /// S and V come from the converter's result for 300, clamped separately. For out-of-range
        /// input, the two forms can therefore describe different colors.
        /// </summary>
        private MultiColor(float argR, float argG, float argB, 
                          float argH, float argS, float argV) {
            m_colorR = MathHelper.Clamp(argR, 0, 255);
            m_colorG = MathHelper.Clamp(argG, 0, 255);
            m_colorB = MathHelper.Clamp(argB, 0, 255);
            
            m_colorH = MathHelper.Clamp(argH, 0, 360);
            m_colorS = MathHelper.Clamp(argS, 0, 100);
            m_colorV = MathHelper.Clamp(argV, 0, 100);

            sanityCheck();
        }

        /// <summary>
        /// Red &amp; others as 0...255
        /// </summary>
        public float R => m_colorR;
        /// <summary>
        /// Red &amp; others as 0...255
        /// </summary>
        public float G => m_colorG;
        /// <summary>
        /// Red &amp; others as 0...255
        /// </summary>
        public float B => m_colorB;

        /// <summary>
        /// Hue
        /// </summary>
        public float H => m_colorH;
        /// <summary>
        /// Saturation &amp; others as 0...100
        /// </summary>
        public float S => m_colorS;
        /// <summary>
        /// Saturation &amp; others as 0...100
        /// </summary>
        public float V => m_colorV;

        [NotNull]
        public static MultiColor FromHSV(float argH, float argS, float argV, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            // A null argument falls back to the shared OpenCore instance.
            argColorConverter = argColorConverter ?? OpenCoreHsvColorConverter.DefaultInstance;
            float R, G, B;
            argColorConverter.HSVtoRGB(argH, argS, argV, out R, out G, out B);
            // The HSV arguments are stored as given (after clamping), not recomputed from the
            // converter's RGB result.
            return new MultiColor(R, G, B, argH, argS, argV);
        }
        [NotNull]
        public static MultiColor FromColorHSV(ColorHSV argColorHsv, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            // ColorHSV carries S and V in 0..1, so they are scaled up here: S 0.25 becomes 25. Hue
            // is passed unchanged.
            return FromHSV(argColorHsv.H, argColorHsv.S * 100.0f, argColorHsv.V * 100.0f, argColorConverter);
        }
        
        [NotNull]
        public static MultiColor FromColorRGB(ColorRGB argC, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            // ColorRGB channels are taken as 0..1, so 0.5 becomes 127.5.
            return FromRGB(argC.R * 255.0f, argC.G * 255.0f, argC.B * 255.0f, argColorConverter);
        }
        [NotNull]
        public static MultiColor FromColor(Color argC, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            // System.Drawing.Color channels are already bytes in 0..255. The alpha channel is not
            // carried over.
            return FromRGB(argC.R, argC.G, argC.B, argColorConverter);
        }

        [NotNull]
        public static MultiColor FromRGB(float argR, float argG, float argB, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            argColorConverter = argColorConverter ?? OpenCoreHsvColorConverter.DefaultInstance;
            float argH, argS, argV;
            argColorConverter.RGBtoHSV(argR, argG, argB, out argH, out argS, out argV);
            return new MultiColor(argR, argG, argB, argH, argS, argV);
        }

        public Color ToColor() {
            // Math.Round uses banker's rounding by default, so 127.5 becomes 128 and 126.5 becomes
            // 126. Because the channels are clamped, the rounded values always fit FromArgb. The
            // three-argument overload gives an opaque color.
            return Color.FromArgb((int) Math.Round(R), (int) Math.Round(G), (int) Math.Round(B));
        }

        public System.Windows.Media.Color ToWPFColor() {
            // Same rounding as ToColor. Since the channels are clamped to 0..255, the byte casts
            // cannot wrap.
            return System.Windows.Media.Color.FromRgb((byte) Math.Round(R), (byte) Math.Round(G), (byte) Math.Round(B));
        }

        [NotNull]
        public static MultiColor FromIC_RGBY32F(IC_RGBY32F argC, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            // IC_RGBY32F channels are treated as 0..1 and scaled to 0..255. Its fourth component
            // is ignored.
            return FromRGB(argC.r * 255f, argC.g * 255f, argC.b * 255f, argColorConverter);
        }
        [NotNull]
        public static MultiColor FromIC_RGB32F(IC_RGB32F argC, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            // IC_RGB32F channels are taken as already 0..255. This matches ToIC_RGB32F, which
            // writes R, G and B unscaled.
            return FromRGB(argC.r, argC.g, argC.b, argColorConverter);
        }

        [NotNull]
        public static MultiColor FromNormalizedRGB(float argR, float argG, float argB, [CanBeNull] IHsvColorConverter argColorConverter = null) {
            // Inputs in 0..1 are scaled to 0..255, so 1.0 becomes 255.
            return FromRGB(argR * 255.0f, argG * 255.0f, argB * 255.0f, argColorConverter);
        }

        public IC_RGB32F ToIC_RGB32F() {
            return new IC_RGB32F(R, G, B);
        }
        public IC_RGBY32F toIC_RGBY32F() {
            // Reverses FromIC_RGBY32F's scaling and sets the fourth component to 1.0.
            return new IC_RGBY32F(R / 255.0f, G / 255.0f, B / 255.0f, 1.0f);
        }


        public OC_SRGB ToOC_SRGB() {
            // Passes the 0..255 channels to OC_SRGB unscaled.
            return new OC_SRGB(R, G, B);
        }

        public ColorHSV ToColorHSV() {
            // Reverses FromColorHSV's scaling: an S of 25 becomes 0.25.
            return new ColorHSV(H, S / 100.0f, V / 100.0f);
        }

        private void sanityCheck() {
        }
    }
}
