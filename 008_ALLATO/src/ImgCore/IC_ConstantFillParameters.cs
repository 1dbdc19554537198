/*
 * Holds one float fill value in a sequential, 4-byte-packed layout, so its field order and size
 * stay fixed when it is marshalled.
 */
using System.Reflection;
using System.Runtime.InteropServices;

using GARTARO.ResharperAnnotations;

namespace ImgCore
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
    public struct IC_ConstantFillParameters
    {
        public float fillValue;
    }
}
