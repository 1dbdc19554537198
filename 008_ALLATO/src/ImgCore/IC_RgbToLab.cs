using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    // Global (BriviVel Base)
    [Flags]
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_RgbToLabFlags : uint
    {
        /// <summary>
        /// The enum is backed by uint; the values are single bits that can be combined.
        /// </summary>
        none = 0x0,
        // Converge absolute CHAD from media whitepoint.
        vonKries = 0x1,
        // Return values quantized to 8-bit.
        // Doesn't do anything unless the function takes integer rgb values, and add the ccRgbToLabFlags input flag ccRgbToLab_recommended_flags
        quantize = 0x2,

        // Use ADBE proofing method.
        // Do not use this flag unless you must produce the same results as Adobe InDesign.
        // Chromatic adaptation is taken from media white tint,
        // no blackpoint compensation,
        // no B2A type compensation. 
        emulate_ADBE = 0x4,
        // Use LCMS proofing method.
        // Chromatic adaptation is taken from D50, black point algorithm using luminance, standard setting as lcms
        emulate_LCMS = 0x8,
        // Only the MSFT emulation methods Uses the Bradford Chromatic Adaptation Transform.
        emulate_MSFT = (emulate_ADBE | 0x8 | 0x4),
        // Only the APPL emulation methods Uses the Bradford Chromatic Adaptation Transform.
        emulate_APPL = 0x10,

        // Black point compensation.
        // Turns on Adobe-specific behavior, otherwise does nothing at all.
        bpc = 0x100
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_RgbToLabMessage : uint
    {
        /// <summary>
        /// Entries after curves_mismatch = 6 count on, so warn_intent is 7 and warn_white_tint is
        /// 15.
        /// </summary>
        end = 0,
        unsupported = 1,
        unsupported_dcs = 2,
        unsupported_pcs = 3,
        unsupported_class = 4,
        unsupported_LUT = 5,
        curves_mismatch = 6,
        warn_intent,
        warn_dual_transforms,
        warn_black_offset,
        warn_dark_slope,
        warn_adapt_use_media,
        warn_adapt_use_D50,
        warn_media_use_D50,
        warn_illuminant_D50,
        warn_white_tint
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RgbToLabMessages
    {
        /// <summary>
        /// msgList is a fixed 20-slot array. msgCount says how many of the slots are filled, and
        /// msgCap holds the capacity.
        /// </summary>
        public UInt32 msgCap;
        public UInt32 msgCount;
        /// <summary>
        /// The array must be allocated with exactly 20 elements for marshalling. Each entry is a
        /// 4-byte uint enum.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public IC_RgbToLabMessage[] msgList;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RgbToLabOptions
    {
        // PCS whitepoint policy.
        public IC_RgbToLabWhitepointPolicy policyWhitepoint;

        // Adaptation policy.
        public IC_RgbToLabAdaptationPolicy policyAdaptation;

        // Chromatic adaptation and whitepoint emulation properties
        public IC_RgbToLabFlags flags;

        // Bits per channel for quantized curves. Set to 0 to disable quantization.
        // Requires RGB flag in IC_RgbToLab.
        public UInt32 quantize_curves;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RgbToLabOptionsFull
    {
        /// <summary>
        /// The struct is embedded inline, so its four 4-byte fields come first in this layout.
        /// </summary>
        public IC_RgbToLabOptions opt; // The underlying ICC options, a bitmask
        /// <summary>
        /// The field holds at most 31 characters plus a terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string keyI18N; // The i18n tag this is currently localized to
        /// <summary>
        /// The field holds at most 3 characters plus a terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string lang; // language+country (zh_TW) if they differ, language (fr_FR) if not
        /// <summary>
        /// This nested type is laid out inline and sets the offset of order.
        /// </summary>
        public Utf8Marshaled_IC_MAX_PATH title; // The localized string
        /// <summary>
        /// A lower positive number sorts first, and -1 means no detected position.
        /// </summary>
        public int order; // 1==best position, 2==next etc, any non-detect (-1) will be higher though
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_RgbToLabWhitepointPolicy : uint
    {
        // only set if the profile declares media whitepoint with a well-known color
        unambiguous = 0,
        // uses D50 as PCS whitepoint. Required by ICC Absolute
        D50 = 1,
        // the media whitepoint as PCS whitepoint. Matches the 90%+ profiles of cameras and monitors.
        white = 2,
        // the profile uses illuminant as PCS whitepoint. Used for subsurface reflections.
        illuminant = 3
    };

    /// <summary>
    /// The enum is backed by uint to match the 4-byte native field in IC_RgbToLabOptions.
    /// </summary>
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_RgbToLabAdaptationPolicy : UInt32
    {
        // Preserve absolute CHAD. Not recommended unless your tristimulus sources are inextricably absolute.
        none = 0,
        // Preserve CIELab relative to D50.
        D50 = 1,
        // Preserve CIELab relative to D65.
        D65 = 2,
        // Preserve CIELab relative the media whitepoint.
        media = 3,
        // Preserve CIELab relative to the profile whitepoint.
        profile = 4
    };
}
