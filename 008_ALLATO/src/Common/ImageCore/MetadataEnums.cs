/*
 * Enumerates camera metadata values such as focus, drive, exposure, flash, orientation, quality,
 * metering, noise reduction, string encoding and subject distance. Most of these enums reserve -1
 * for Uninitialized and -2 for Unavailable beside their real values, so code reading a field must
 * check for these before treating it as a real setting. POMDColorSpace and POMDImageOrientation
 * break that pattern, as noted on each.
 */
namespace ALLATO.Common.ImageCore
{
    /// <summary>
    /// Real modes run 0 to 6 and the two negative sentinels sit below them, so a value of 0 or more
    /// is either a known mode or Unknown.
    /// </summary>
    public enum POMDAutoFocusMode
    {
        POMDAutoFocusModeUnknown = 0,
        POMDAutoFocusModeManual = 1,
        POMDAutoFocusModeSingle = 2,
        POMDAutoFocusModeContinous = 3,
        POMDAutoFocusModeOneShot = 4,
        POMDAutoFocusModeAIServo = 5,
        POMDAutoFocusModeAIFocus = 6,
        POMDAutoFocusModeUninitialized = -1,
        POMDAutoFocusModeUnavailable = -2,
    }

    /// <summary>
    /// Here Uninitialized is 0 rather than -1, so default(POMDColorSpace) is Uninitialized, and
    /// Uncalibrated is 65535, far above sRGB = 1.
    /// </summary>
    public enum POMDColorSpace
    {
        EPOMDColorSpaceSRGB = 1,
        EPOMDColorSpaceUncalibrated = 65535,
        EPOMDColorSpaceUninitialized = 0,
        EPOMDColorSpaceUnavailable = -2,
    }

    public enum POMDDriveMode
    {
        POMDDriveModeUnknown = 0,
        POMDDriveModeSingleShot = 1,
        POMDDriveModeContinuous = 2,
        POMDDriveModeContinuousLow = 3,
        POMDDriveModeContinuousHigh = 4,
        POMDDriveModeSelfTimer = 5,
        POMDDriveModeMirrorUp = 6,
        POMDDriveModeBracketing = 7,
        POMDDriveModeInterval = 8,
        POMDDriveModeUninitialized = -1,
        POMDDriveModeUnavailable = -2,
    }

    public enum POMDExposureMode
    {
        EPOMDExposureAuto = 0,
        EPOMDExposureManual = 1,
        EPOMDExposureAutoBracket = 2,
        EPOMDExposureModeUninitialized = -1,
        EPOMDExposureModeUnavailable = -2,
    }

    public enum POMDExposureProgram
    {
        EPOMDUndefinedProgram = 0,
        EPOMDManualProgram = 1,
        EPOMDNormalProgram = 2,
        EPOMDAperturePriorityProgram = 3,
        EPOMDShutterPriorityProgram = 4,
        EPOMDCreativeProgram = 5,
        EPOMDActionProgram = 6,
        EPOMDPortraitProgram = 7,
        EPOMDLandscapeProgram = 8,
        EPOMDExposureProgramUninitialized = -1,
        EPOMDExposureProgramUnavailable = -2,
    }

    /// <summary>
    /// Values are sparse (0, 1, 5, 7, 9 up to 95), so they can't serve as an array index or be
    /// range-checked as a contiguous block, and Enum.IsDefined is one way to test whether a raw
    /// number names a member.
    /// </summary>
    public enum POMDFlash
    {
        EPOMDFlashNoFlash = 0,
        EPOMDFlashFired = 1,
        EPOMDFlashNoStrobeReturn = 5,
        EPOMDFlashStrobeReturnDetected = 7,
        EPOMDFlashCompulsoryMode = 9,
        EPOMDFlashCompulsoryModeNoReturnLight = 13,
        EPOMDFlashCompulsoryModeReturnLightDetected = 15,
        EPOMDFlashNoFlashCompulsoryMode = 16,
        EPOMDFlashNoFlashAutoMode = 24,
        EPOMDFlashFiredAutoMode = 25,
        EPOMDFlashFiredAutoModeNoReturnLight = 29,
        EPOMDFlashFiredAutoModeReturnLightDetected = 31,
        EPOMDFlashNoFlashFunction = 32,
        EPOMDFlashFiredRedEye = 65,
        EPOMDFlashFiredRedEyeNoReturnLight = 69,
        EPOMDFlashFiredRedEyeReturnLightDetected = 71,
        EPOMDFlashFiredCompulsoryRedEye = 73,
        EPOMDFlashFiredCompulsoryRedEyeNoReturnLight = 77,
        EPOMDFlashFiredCompulsoryRedEyeReturnLightDetected = 79,
        EPOMDFlashFiredAutoModeRedEye = 89,
        EPOMDFlashFiredAutoRedEyeNoReturnLight = 93,
        EPOMDFlashFiredAutoRedEyeReturnLightDetected = 95,
        EPOMDFlashUninitialized = -1,
        EPOMDFlashUnavailable = -2,
    }

    /// <summary>
    /// Only values 1 to 8 are defined, with no sentinels and no zero member, so
    /// default(POMDImageOrientation) is 0 and names no orientation.
    /// </summary>
    public enum POMDImageOrientation
    {
        OrientationTopLeft = 1,
        OrientationTopRight = 2,
        OrientationBottomRight = 3,
        OrientationBottomLeft = 4,
        OrientationLeftTop = 5,
        OrientationRightTop = 6,
        OrientationRightBottom = 7,
        OrientationLeftBottom = 8,
    }

    /// <summary>
    /// There is no zero member: real qualities are 1 to 9, Unknown is 10, and an unset field is 0,
    /// which names none of them.
    /// </summary>
    public enum POMDImageQuality
    {
        EPOMDImageQualityRaw = 1,
        EPOMDImageQualityRawLarge = 2,
        EPOMDImageQualityRawMedium = 3,
        EPOMDImageQualityRawSmall = 4,
        EPOMDImageQualityRawP1Flat = 5,
        EPOMDImageQualityRawP1Tagged = 6,
        EPOMDImageQualityRawP1Exif = 7,
        EPOMDImageQualityRawP1IIQSmall = 8,
        EPOMDImageQualityRawP1IIQLarge = 9,
        EPOMDImageQualityUnknown = 10,
        EPOMDImageQualityUninitialized = -1,
        EPOMDImageQualityUnavailable = -2,
    }

    public enum POMDMeteringMode
    {
        EPOMDMeteringModeUnknown = 0,
        EPOMDMeteringModeAverage = 1,
        EPOMDMeteringModeCenterWeightedAverage = 2,
        EPOMDMeteringModeSpot = 3,
        EPOMDMeteringModeMultiSpot = 4,
        EPOMDMeteringModePattern = 5,
        EPOMDMeteringModePartial = 6,
        EPOMDMeteringModeUninitialized = -1,
        EPOMDMeteringModeUnavailable = -2,
    }

    /// <summary>
    /// Unknown is 1 rather than 0, and On is 2 and Off is 3, so 0 does not mean Off.
    /// </summary>
    public enum POMDNoiseReduction
    {
        EPOMDNoiseReductionUnknown = 1,
        EPOMDNoiseReductionOn = 2,
        EPOMDNoiseReductionOff = 3,
        EPOMDNoiseReductionUninitialized = -1,
        EPOMDNoiseReductionUnavailable = -2,
    }

    /// <summary>
    /// There is no zero member here either, and Unknown is 4, after the three named encodings.
    /// </summary>
    public enum POMDStringEncoding
    {
        POMDStringEncodingASCII = 1,
        POMDStringEncodingJIS = 2,
        POMDStringEncodingUnicode = 3,
        POMDStringEncodingUnknown = 4,
        POMDStringEncodingUninitialized = -1,
        POMDStringEncodingUnavailable = -2,
    }

    /// <summary>
    /// Unknown is 0 here, so an unset field reads as Unknown rather than Uninitialized.
    /// </summary>
    public enum POMDSubjectDistanceRange
    {
        POMDSubjectDistanceRangeUnknown = 0,
        POMDSubjectDistanceRangeMacro = 1,
        POMDSubjectDistanceRangeCloseView = 2,
        POMDSubjectDistanceRangeDistantView = 3,
        POMDSubjectDistanceRangeUninitialized = -1,
        POMDSubjectDistanceRangeUnavailable = -2,
    }
}
