using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    /// <summary>
    /// An 8-bit RGB colour, as used for mask display colours and guides.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RGB32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte reserved;

        public IC_RGB32(byte argR, byte argG, byte argB)
        {
            r = argR;
            g = argG;
            b = argB;
            reserved = 0;
        }

        /// <summary>
        /// Takes the colour's RGB; its alpha is not part of this type.
        /// </summary>
        public static IC_RGB32 FromColor(Color argColor)
        {
            return new IC_RGB32(argColor.R, argColor.G, argColor.B);
        }
    }

    /// <summary>
    /// A float RGB colour on the 0..255 scale (white balance, dehaze colour).
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RGB32F
    {
        public float r;
        public float g;
        public float b;

        public IC_RGB32F(float argR, float argG, float argB)
        {
            r = argR;
            g = argG;
            b = argB;
        }
    }

    /// <summary>
    /// A float RGB colour on the 0..1 scale with its luminance y (skin tone samples and readouts).
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RGBY32F
    {
        public float r;
        public float g;
        public float b;
        public float y;

        public IC_RGBY32F(float argR, float argG, float argB, float argY)
        {
            r = argR;
            g = argG;
            b = argB;
            y = argY;
        }
    }

    /// <summary>
    /// A float RGB colour with an extra luminance channel x, as the levels tool uses.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RGBEx32F
    {
        public float x;
        public float r;
        public float g;
        public float b;

        public IC_RGBEx32F(float argX, float argR, float argG, float argB)
        {
            x = argX;
            r = argR;
            g = argG;
            b = argB;
        }
    }

    /// <summary>
    /// Colour space signatures of an ICC profile header.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum ICC_ProfileSignature : uint
    {
        Unknown = 0,
        RGB = 0x52474220,  // 'RGB '
        CMYK = 0x434D594B, // 'CMYK'
        GRAY = 0x47524159, // 'GRAY'
        Lab = 0x4C616220,  // 'Lab '
    }

    /// <summary>
    /// Result of the colour profile building calls.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_ERROR
    {
        IC_ERROR_OK = 0,
        IC_ERROR_FAILED = 1,
    }
}
