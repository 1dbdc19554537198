using System.Collections.Immutable;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Core.Retouching;

internal static class RetouchingAnalyticsReporter
{
    /// <summary>
    /// Feature category for per-mask-type events; the modified-mask events append
    /// c_skinToneMaskModifiedKey to it, giving "Tool|RetouchFaces|Use|MaskModification".
    /// </summary>
    internal const string c_maskTypeRoot = "Tool|RetouchFaces|Use";
    internal const string c_usedOnVariantRoot = "Feature|Retouching";
    internal const string c_usedOnVariantKey = "Use";
    internal const string c_retouchHairKey = "Hair";
    internal const string c_skinTonePickedFaceKey = "Skin Tone Picked Single Face";
    internal const string c_skinTonePickedAllFacesKey = "Skin Tone Picked All Faces";
    internal const string c_skinToneMaskModifiedKey = "|MaskModification";

    public static void ReportRetouchingAnalyticsAfterMaskCreation(IUserAnalyticsMonitor argUserAnalyticsMonitor,
        LocalAdjustmentsMaskType argMaskType, ICoreVariant? argParentVariant, bool argIsFirstMaskOnVariant)
    {
        // Without a variant nothing is reported, not even the mask type event.
        if (argParentVariant == null)
        {
            Log.LogLineAndDebugFail(
                $"Warning: Can't report analytics with no variant in {nameof(ReportRetouchingAnalyticsAfterMaskCreation)}");
            return;
        }

        // Mask types missing from the map are logged but still allow the first-use event below.
        if (s_maskTypeToAnalyticsKey.TryGetValue(argMaskType, out string? analyticsKey))
        {
            argUserAnalyticsMonitor.TrackFeature(c_maskTypeRoot, analyticsKey);
        }
        else
        {
            Log.LogLineAndDebugFail(
                $"Warning: Unknown mask type in {nameof(ReportRetouchingAnalyticsAfterMaskCreation)}: {argMaskType}");
        }

        // The variant-level event fires once per variant, controlled by the caller's first-mask
        // flag.
        if (argIsFirstMaskOnVariant)
        {
            ReportFirstUseOnVariant(argUserAnalyticsMonitor);
        }
    }

    public static void ReportRetouchHair(IUserAnalyticsMonitor argUserAnalyticsMonitor, bool argIsFirstMaskOnVariant)
    {
        argUserAnalyticsMonitor.TrackFeature(c_maskTypeRoot, c_retouchHairKey);

        if (argIsFirstMaskOnVariant)
        {
            ReportFirstUseOnVariant(argUserAnalyticsMonitor);
        }
    }

    public static void ReportSkinTonePicked(IUserAnalyticsMonitor argUserAnalyticsMonitor, bool argIsIndividualFace)
    {
        argUserAnalyticsMonitor.TrackFeature(c_maskTypeRoot,
            argIsIndividualFace ? c_skinTonePickedFaceKey : c_skinTonePickedAllFacesKey);
    }

    public static void ReportMaskModified(IUserAnalyticsMonitor argUserAnalyticsMonitor,
        LocalAdjustmentsMaskType argMaskType)
    {
        // Unknown types are skipped entirely since there is no key to report.
        if (!s_maskTypeToAnalyticsKey.TryGetValue(argMaskType, out string? analyticsKey))
        {
            Log.LogLineAndDebugFail(
                $"Warning: Unknown mask type in {nameof(ReportMaskModified)}: {argMaskType}");
            return;
        }

        argUserAnalyticsMonitor.TrackFeature($"{c_maskTypeRoot}{c_skinToneMaskModifiedKey}", analyticsKey);
    }

    private static void ReportFirstUseOnVariant(IUserAnalyticsMonitor argUserAnalyticsMonitor)
    {
        argUserAnalyticsMonitor.TrackFeature(c_usedOnVariantRoot, c_usedOnVariantKey);
    }

    /// <summary>
    /// Mask types absent here, such as hair, have dedicated report methods or are logged as
    /// unknown.
    /// </summary>
    internal static readonly IReadOnlyDictionary<LocalAdjustmentsMaskType, string> s_maskTypeToAnalyticsKey =
        new Dictionary<LocalAdjustmentsMaskType, string>
        {
            [LocalAdjustmentsMaskType.BLEMISHES] = "Blemishes",
            [LocalAdjustmentsMaskType.BLEMISHES_NECK] = "Blemishes Neck",
            [LocalAdjustmentsMaskType.DARK_CIRCLES] = "Dark Circles",
            [LocalAdjustmentsMaskType.EVEN_SKIN] = "Even Skin",
            [LocalAdjustmentsMaskType.EVEN_SKIN_NECK] = "Even Skin Neck",
            [LocalAdjustmentsMaskType.FACE_CONTOURING] = "Contouring",
            [LocalAdjustmentsMaskType.TEETH_WHITENING] = "Teeth Whitening",
            [LocalAdjustmentsMaskType.EYE_BRIGHTEN_IRIS_LEFT] = "Eye Bright Left Iris",
            [LocalAdjustmentsMaskType.EYE_BRIGHTEN_SCLERA_LEFT] = "Eye Bright Left Sclera",
            [LocalAdjustmentsMaskType.EYE_BRIGHTEN_IRIS_RIGHT] = "Eye Bright Right Iris",
            [LocalAdjustmentsMaskType.EYE_BRIGHTEN_SCLERA_RIGHT] = "Eye Bright Right Sclera",
            [LocalAdjustmentsMaskType.EVEN_SKIN_BODY] = "Even Skin Body",
            [LocalAdjustmentsMaskType.SKIN_TONE_FACE] = "Skin Tone Face",
            [LocalAdjustmentsMaskType.SKIN_TONE_BODY] = "Skin Tone Body"
        }.ToImmutableDictionary();
}
