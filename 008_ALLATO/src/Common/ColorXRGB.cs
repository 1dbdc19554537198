/*
 * Immutable four-channel float colour: r, g and b, plus an x channel that the ColorRGB constructor
 * fills with their mean and that Channels.RGB reads and writes. Values come in from ColorRGB, from
 * raw floats or from ImgCore's IC_RGBY32F, and go out as IC_RGBEx32F. Changing one channel means
 * building a copy through the channel-replacing constructor.
 */
using System;
using ImgCore;

namespace ALLATO.Common
{
    [Serializable]
    public struct ColorXRGB
    {
        private readonly float r;
        private readonly float g;
        private readonly float b;
        private readonly float x;

        public float R => r;

	    public float G => g;

	    public float B => b;

	    public float X => x;

	    public enum Channels
        {
            RGB,
            R,
            G,
            B,
        }

        /// <summary>
        /// Channels.RGB selects x, not a mix of r, g and b. A value outside the enum also falls
        /// back to x.
        /// </summary>
        public float getChannel(Channels channel)
        {
            switch (channel)
            {
                case Channels.RGB:
                    return x;
                case Channels.R:
                    return r;
                case Channels.G:
                    return g;
                case Channels.B:
                    return B;
                default:
                    return x;
            }
        }

        public IC_RGBEx32F ToIC_RGBEx32F()
        {
            // Passes x first, then r, g and b.
            return new IC_RGBEx32F(x, r, g, b);
        }

        public ColorXRGB(ColorRGB source)
        {
            // x is the mean of the source channels: (0.3, 0.6, 0.9) gives x = 0.6.
            x = source.Average().R;
            r = source.R;
            g = source.G;
            b = source.B;
        }

        /// <summary>
        /// Copies all four channels, then overwrites only the chosen one. For example, channel G
        /// with 0.7 keeps x, r and b. A value outside the enum leaves an exact copy.
        /// </summary>
        public ColorXRGB(ColorXRGB source, Channels channel, float value)
        {
            x = source.X;
            r = source.R;
            g = source.G;
            b = source.B;

            switch (channel)
            {
                case Channels.RGB:
                    x = value;
                    break;
                case Channels.R:
                    r = value;
                    break;
                case Channels.G:
                    g = value;
                    break;
                case Channels.B:
                    b = value;
                    break;
                default:
                    break;
            }
        }

        public ColorXRGB(float x, float r, float g, float b)
        {
            this.x = x;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public ColorXRGB(IC_RGBY32F argIcRGBy32F)
        {
            // The source's y field becomes x.
            x = argIcRGBy32F.y;
            r = argIcRGBy32F.r;
            g = argIcRGBy32F.g;
            b = argIcRGBy32F.b;
        }


        public override int GetHashCode()
        {
            // XOR of the four hashes, so swapping values between channels leaves the hash
            // unchanged.
            return x.GetHashCode() ^ r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ;
        }

        public override bool Equals(Object obj)
        {
            if (obj is ColorXRGB)
                return Equals((ColorXRGB)obj);
            else
                return false;
        }

        public bool Equals(ColorXRGB rhs)
        {
            return x == rhs.x && r == rhs.r && g == rhs.g && b == rhs.b ;
        }

        public static bool operator ==(ColorXRGB lhs, ColorXRGB rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ColorXRGB lhs, ColorXRGB rhs)
        {
            return !lhs.Equals(rhs);
        }
    }
}
