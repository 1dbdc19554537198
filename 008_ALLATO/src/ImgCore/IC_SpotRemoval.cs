/*
 * Describes spot-removal edits as a fixed-layout struct for native interop, holding a count plus
 * parallel arrays of 100 slots with each spot's type, position, size and clone position.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_SpotRemovalList
    {
        public int enable;
        public int count;

        /// <summary>
        /// ByValArray embeds all 100 elements inline, and a managed array shorter than that fails
        /// to marshal.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public IC_SpotRemovalType[] spot_type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public IC_POINTF[] spot_pos;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public float[] spot_size;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public IC_POINTF[] clone_pos;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_SpotRemovalType
    {
        spotRemovalNone = 0,
        /// <summary>
        /// The implicit values 1 to 4 follow, so inserting a member renumbers the later ones.
        /// </summary>
        spotRemovalBlack,
        spotRemovalSpot,
        spotRemovalDust,
        spotRemovalClone
    };
}
