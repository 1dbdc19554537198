/*
 * Converts colors between RGB and HSV and rescales a color's saturation. Adjust goes from RGB to
 * HSV, scales S, then goes back to RGB, so the two conversions work as a pair: H is in degrees [0,
 * 360), and S and V keep the scale of the RGB channels. The Color overload wraps the same path
 * through ColorRGB.
 */
using System;
using System.Drawing;

namespace ALLATO.Common
{
    public static class ColorHelper
    {
        /// <summary>
        /// The hue is split into six 60-degree sectors: i picks the sector and f is the position
        /// inside it, for example H=90, S=1, V=1 gives H2=1.5, i=1, f=0.5, p=0, q=0.5, t=0.5, so
        /// case 1 yields R=0.5, G=1, B=0.
        /// </summary>
        public static ColorRGB HSVtoRGB(ColorHSV HSV)
        {
            float R = 0;
            float G = 0;
            float B = 0;
            float H = HSV.H;
            float S = HSV.S;
            float V = HSV.V;
            // Zero saturation is a gray, so hue is ignored and all channels equal V.
            if (S == 0)
            {
                R = V;
                G = V;
                B = V;
            }
            else
            {
                int i;
                float f, p, q, t;
                var H2 = H / 60;
                i = (int)Math.Floor(H2);
                f = H2 - i;
                p = V * (1 - S);
                q = V * (1 - S * f);
                t = V * (1 - S * (1 - f));
                switch (i)
                {
                    case 0:
                        R = V;
                        G = t;
                        B = p;
                        break;
                    case 1:
                        R = q;
                        G = V;
                        B = p;
                        break;
                    case 2:
                        R = p;
                        G = V;
                        B = t;
                        break;
                    case 3:
                        R = p;
                        G = q;
                        B = V;
                        break;
                    case 4:
                        R = t;
                        G = p;
                        B = V;
                        break;
                    case 5:
                        R = V;
                        G = p;
                        B = q;
                        break;
                }
            }
            var res = new ColorRGB(R, G, B);
            return res;
        }

        /// <summary>
        /// V is the largest channel and S is (max-min)/max; the hue comes from whichever channel is
        /// largest, offset by 0, 2 or 4 sectors before scaling to degrees.
        /// </summary>
        public static ColorHSV RGBtoHSV(ColorRGB RGB)
        {
            float H;
            float S;
            float V;
            float R = RGB.R;
            float G = RGB.G;
            float B = RGB.B;
            float Min = Math.Min(Math.Min(R, G), B);
            float max = Math.Max(Math.Max(R, G), B);
            float delta = max - Min;
            V = max;
            // Black (max 0) and grays (delta 0) have no defined hue, so both H and S are set to 0.
            if (max == 0 || delta == 0)
            {
                S = 0;
                H = 0;
            }
            else
            {
                S = delta / max;
                if (R == max)
                {
                    H = (G - B) / delta;
                }
                else
                {
                    if (G == max)
                    {
                        H = 2 + (B - R) / delta;
                    }
                    else
                    {
                        H = 4 + (R - G) / delta;
                    }
                }
            }
            H = H * 60;
            // Red-dominant colors with B > G give a negative hue, for example R=1, G=0, B=0.5
            // gives -0.5 sectors, which is -30 and is wrapped to 330.
            if (H < 0)
            {
                H = H + 360;
            }
            return new ColorHSV(H, S, V);
        }

        /// <summary>
        /// The factor multiplies S and the result is capped at 1, for example S=0.6 with factor 2
        /// gives 1.2, which is capped to 1; a factor of 0 turns the color into a gray of the same
        /// V.
        /// </summary>
        public static ColorRGB Adjust(ColorRGB color, float saturation)
        {
            if (saturation < 0)
            {
                throw new ArgumentOutOfRangeException("saturation", saturation, "saturation must be positive");
            }
            // Get the HSV
            var hsl = RGBtoHSV(color);
            
            // Adjust the saturation
            hsl = new ColorHSV(hsl.H, Math.Min(1f, (hsl.S * saturation)), hsl.V);

            // back to RGB
            return HSVtoRGB(hsl);

        }

        public static Color Adjust(Color color, float saturation)
        {
            var rgbVerNorm = new ColorRGB(color);
            var newColor = Adjust(rgbVerNorm, saturation);
            return newColor.ToColor();
        }
    }

}
