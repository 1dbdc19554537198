using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_POMDDriveMode_t
    {
        /// <summary>
        /// The members count on from 0, so POMDDriveModeBurst is 9.
        /// </summary>
        POMDDriveModeUnknown = 0,
        POMDDriveModeSingleShot,
        POMDDriveModeContinuous,
        POMDDriveModeContinuousLow,
        POMDDriveModeContinuousHigh,
        POMDDriveModeSelfTimer,
        POMDDriveModeMirrorUp,
        POMDDriveModeBracketing,
        POMDDriveModeInterval,
        POMDDriveModeBurst
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_POMDExposureMode_t
    {
        /// <summary>
        /// The explicit values 0 to 2 are what the engine uses.
        /// </summary>
        EPOMDAutoExposure = 0,
        EPOMDManualExposure = 1,
        EPOMDAutoBracketExposure = 2,
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_POMDExposureProgram_t
    {
        EPOMDUndefinedProgram = 0,
        EPOMDManualProgram = 1,
        EPOMDNormalProgram = 2,
        EPOMDAperturePriorityProgram = 3,
        EPOMDShutterPriorityProgram = 4,
        EPOMDCreativeProgram = 5,
        EPOMDActionProgram = 6,
        EPOMDPortraitProgram = 7,
        EPOMDLandscapeProgram = 8
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_POMDFlash_t
    {
        /// <summary>
        /// The values are bit patterns, not a simple sequence. Bit 0 means fired, bits 1 and 2 are
        /// return light, bits 3 and 4 are mode, bit 5 means no flash function and bit 6 is red-eye.
        /// For example, 0x4F is 0x40, red-eye, plus 0x08, compulsory mode, plus 0x07, fired with
        /// return detected.
        /// </summary>
        EPOMDFlashNoFlash = 0x00,
        EPOMDFlashFired = 0x01,
        EPOMDFlashNoStrobeReturn = 0x05,
        EPOMDFlashStrobeReturnDetected = 0x07,
        EPOMDFlashNotFired = 0x08,
        EPOMDFlashCompulsoryMode = 0x09,
        EPOMDFlashCompulsoryModeNoReturnLight = 0x0d,
        EPOMDFlashCompulsoryModeReturnLightDetected = 0x0f,
        EPOMDFlashNoFlashCompulsoryMode = 0x10,
        EPOMDFlashNoFlashNotFiredNoReturnLight = 0x14,
        EPOMDFlashNoFlashAutoMode = 0x18,
        EPOMDFlashFiredAutoMode = 0x19,
        EPOMDFlashFiredAutoModeNoReturnLight = 0x1d,
        EPOMDFlashFiredAutoModeReturnLightDetected = 0x1f,
        EPOMDFlashNoFlashFunction = 0x20,
        EPOMDFlashNoFlashNoFlashFunction = 0x30,
        EPOMDFlashFiredRedEye = 0x41,
        EPOMDFlashFiredRedEyeNoReturnLight = 0x45,
        EPOMDFlashFiredRedEyeReturnLightDetected = 0x47,
        EPOMDFlashFiredCompulsoryRedEye = 0x49,
        EPOMDFlashFiredCompulsoryRedEyeNoReturnLight = 0x4d,
        EPOMDFlashFiredCompulsoryRedEyeReturnLightDetected = 0x4f,
        EPOMDFlashFiredAutoModeRedEye = 0x59,
        EPOMDFlashFiredAutoRedEyeNoReturnLight = 0x5d,
        EPOMDFlashFiredAutoRedEyeReturnLightDetected = 0x5F
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_POMDMeteringMode_t
    {
        /// <summary>
        /// The values 0 to 6 are fixed and matched by number.
        /// </summary>
        EPOMDMeteringModeUnknown = 0,
        EPOMDMeteringModeAverage = 1,
        EPOMDMeteringModeCenterWeightedAverage = 2,
        EPOMDMeteringModeSpot = 3,
        EPOMDMeteringModeMultiSpot = 4,
        EPOMDMeteringModePattern = 5,
        EPOMDMeteringModePartial = 6
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_POMDWhiteBalance_t
    {
        /// <summary>
        /// The values are explicit, with 0 for auto and 1 for manual.
        /// </summary>
        EPOMDWhiteBalanceAuto = 0,
        EPOMDWhiteBalanceManual = 1,
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_Preferences
    {
        // The order in which IPTC data is read from the "Application Notes" tag (0x00DC) and the
        // IPTC NAA tag (0x04): the lower number is read first.
        public uint IPTCReadPriorityApplicationNotesTag;

        public uint IPTCReadPriorityIPTCNAATag;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_PrintSharpening
    {
        /// <summary>
        /// paperType is an int code rather than an enum, so only 0, 1 and 2 have the meanings
        /// listed.
        /// </summary>
        public float amount;
        public int paperType; // 0 = Matte (luster); 1 = Glossy; 2 = Transparency
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_MaskDrawParameters
    {
        /// <summary>
        /// wbR, wbG and wbB follow airbrushInterval as three 4-byte floats.
        /// </summary>
        public int airbrushInterval;
        public float wbR;
        public float wbG;
        public float wbB;
        /// <summary>
        /// The mask arrow a repair path covers.
        /// </summary>
        public int coverArrowID;
    };

    // Global (BriviVel Base)
    [ObfuscationAttribute(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public enum IC_ProcessingMethod_t
    {
        // Method 1
        icpmDebugVersion6 = 1,
        // Method 2
        icpmDebugVersion7 = 2,
        /// <summary>
        /// The debug methods continue with explicit values 3 to 9.
        /// </summary>
        icpmDebugEdgeAdaptiveHybrid = 3,
        icpmDebugEdgeAdaptive = 4,
        icpmDebugHardware3 = 5,
        icpmDebugAHD = 6,
        icpmDebugRawCFA = 7,
        icpmDebugBilinear = 8,
        icmpDebugQuick = 9,

        // Legacy methods of C1
        icpmBriviVel6 = 600,
        /// <summary>
        /// The legacy values are 100 times the version number, for example icpmBriviVel7 is 700.
        /// </summary>
        icpmBriviVel7 = 700,
        icpmBriviVel8 = 800,
        icpmBriviVel9 = 900,
        icpmBriviVel10 = 1000,

        /// <summary>
        /// This alias has the same value as icpmBriviVel10, 1000, so ToString on that value may
        /// return either name.
        /// </summary>
        icpmCurrent = icpmBriviVel10
    };
}
