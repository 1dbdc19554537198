/*
 * Immutable float colour built from a grey level, from three channels, or from a
 * System.Drawing.Color scaled to 0..1. Its helpers return new colours: normalized to the largest
 * channel, grey from the max, min or average, or scaled by a factor. It converts back to a Drawing
 * colour and, through a separate extension class, to a WPF colour. Equality compares the three
 * floats exactly, and the hash XORs their hashes.
 */
using System;
using System.Drawing;

namespace ALLATO.Common
{
    [Serializable]
    public struct ColorRGB : IFormattable
    {
        private readonly float r;
        private readonly float g;
        private readonly float b;

        public ColorRGB(float grey)
        : this(grey, grey, grey)
        {
        }

        public ColorRGB(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        /// <summary>
        /// Divides each byte by 255, so a channel of 51 becomes 0.2 and 255 becomes 1. Alpha is
        /// dropped.
        /// </summary>
        public ColorRGB(Color color)
        : this(color.R / 255f, color.G / 255f, color.B / 255f)
        {
        }

        public float R => r;

	    public float G => g;

	    public float B => b;

	    public float MaxChannel => Math.Max(Math.Max(r, g), b);

	    /// <summary>
	    /// Divides every channel by the largest so that channel becomes 1: (0.2, 0.4, 0.1) gives
	    /// (0.5, 1, 0.25). A zero maximum returns the colour as it is rather than dividing by zero.
	    /// The result is a new value.
	    /// </summary>
	    public ColorRGB Normalize()
        {
            float max = MaxChannel;
            if (max == 0)
                return this;
            return new ColorRGB(r / max, g / max, b / max);
        }

        public ColorRGB Max()
        {
            float max = MaxChannel;
            return new ColorRGB(max, max, max);
        }

        public ColorRGB Min()
        {
            float min = Math.Min(Math.Min(r, g), b);
            return new ColorRGB(min, min, min);
        }

        /// <summary>
        /// Arithmetic mean spread over all three channels: (0.3, 0.6, 0.9) gives a grey of 0.6.
        /// </summary>
        public ColorRGB Average()
        {
            float avg = (r + g + b) / 3.0f;
            return new ColorRGB(avg, avg, avg);
        }

        /// <summary>
        /// No clamping is applied, so doubling 0.8 gives 1.6.
        /// </summary>
        public ColorRGB Multiply(float argMultiplier)
        {
            return new ColorRGB(
                R * argMultiplier,
                G * argMultiplier,
                B * argMultiplier);
        }

        public Color ToColor()
        {
            Normalize();
            // Truncates 255 * channel toward zero, so 0.5 gives 127. Channels must lie in 0..1,
            // because a result above 255 or below 0 makes Color.FromArgb throw ArgumentException.
            return Color.FromArgb((int)(255.0f * R), (int)(255.0f * G), (int)(255.0f * B));
        }

        public override string ToString()
        {
            return ToString(string.Empty, null);
        }

        public string ToString(String format)
        {
            return ToString(format, null);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return ToString(String.Empty, formatProvider);
        }

        /// <summary>
        /// Each channel is formatted with the given format and provider before going into the
        /// template. An empty format gives the default float text, so (1, 0.5, 0) prints as (R:1;
        /// G:0.5; B:0) under a culture that uses a period.
        /// </summary>
        public string ToString(String format, IFormatProvider formatProvider)
        {
            return String.Format(formatProvider, "(R:{0}; G:{1}; B:{2})",
                                 R.ToString(format, formatProvider),
                                 G.ToString(format, formatProvider),
                                 B.ToString(format, formatProvider));
        }

        public override int GetHashCode()
        {
            // Equal channels cancel in pairs, so a grey (v, v, v) hashes like v alone. Any
            // reordering of the same three values also gives the same hash.
            return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            if (obj is ColorRGB)
                return Equals((ColorRGB)obj);
            else
                return false;
        }

        public bool Equals(ColorRGB rhs)
        {
            // Exact float comparison with no tolerance. A NaN channel makes a colour unequal even
            // to itself.
            return r == rhs.r && g == rhs.g && b == rhs.b;
        }

        public static bool operator ==(ColorRGB lhs, ColorRGB rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ColorRGB lhs, ColorRGB rhs)
        {
            return !lhs.Equals(rhs);
        }
    }

    /// <summary>
    /// The WPF conversion stands outside ColorRGB: a serializer that reads every method of the
    /// type (BinaryFormatter under Mono) would otherwise need WPF to serialize a colour.
    /// </summary>
    public static class ColorRGBExtensions
    {
        public static System.Windows.Media.Color ToWPFColor(this ColorRGB argColor)
        {
            argColor.Normalize();
            // Uses the same truncation as ToColor, so a channel of 0.5 becomes byte 127.
            return System.Windows.Media.Color.FromRgb((byte)(255.0f * argColor.R),
                                                      (byte)(255.0f * argColor.G),
                                                      (byte)(255.0f * argColor.B));
        }
    }
}
