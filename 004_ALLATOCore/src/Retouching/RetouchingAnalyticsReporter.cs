/*
 * Sends retouching usage events to a user analytics monitor. Mask types are turned into display
 * keys through a fixed table and tracked under the face-retouching tool root. Unknown mask types
 * and a missing variant are logged instead of tracked. When a caller marks an action as the first
 * mask on a variant, a separate feature-level use event is sent as well.
 */
using System.Collections.Immutable;
using ImgCore;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Core.Retouching;

internal static class RetouchingAnalyticsReporter
{
    internal const string c_maskTypeRoot = "Tool|RetouchFaces|Use";
    internal const string c_usedOnVariantRoot = "Feature|Retouching";
    internal const string c_usedOnVariantKey = "Use";
    internal const string c_retouchHairKey = "Hair";
    internal const string c_skinTonePickedFaceKey = "Skin Tone Picked Single Face";
    internal const string c_skinTonePickedAllFacesKey = "Skin Tone Picked All Faces";
    /// <summary>
    /// Appended to c_maskTypeRoot, giving the root "Tool|RetouchFaces|Use|MaskModification" in
    /// ReportMaskModified.
    /// </summary>
    internal const string c_skinToneMaskModifiedKey = "|MaskModification";

    public static void ReportRetouchingAnalyticsAfterMaskCreation(IUserAnalyticsMonitor argUserAnalyticsMonitor,
        IC_RetouchingMaskType argMaskType, ICoreVariant? argParentVariant, bool argIsFirstMaskOnVariant)
    {
        // With no variant, nothing is tracked, not even the first-use event.
        if (argParentVariant == null)
        {
            Log.LogLineAndDebugFail(
                $"Warning: Can't report analytics with no variant in {nameof(ReportRetouchingAnalyticsAfterMaskCreation)}");
            return;
        }

        // An unknown mask type is only logged; the first-use event below is still sent.
        if (s_maskTypeToAnalyticsKey.TryGetValue(argMaskType, out string? analyticsKey))
        {
            argUserAnalyticsMonitor.TrackFeature(c_maskTypeRoot, analyticsKey);
        }
        else
        {
            Log.LogLineAndDebugFail(
                $"Warning: Unknown mask type in {nameof(ReportRetouchingAnalyticsAfterMaskCreation)}: {argMaskType}");
        }

        if (argIsFirstMaskOnVariant)
        {
            ReportFirstUseOnVariant(argUserAnalyticsMonitor);
        }
    }

    public static void ReportRetouchHair(IUserAnalyticsMonitor argUserAnalyticsMonitor, bool argIsFirstMaskOnVariant)
    {
        // Hair has no entry in the mask-type table, so it uses its own fixed key under the same
        // root.
        argUserAnalyticsMonitor.TrackFeature(c_maskTypeRoot, c_retouchHairKey);

        if (argIsFirstMaskOnVariant)
        {
            ReportFirstUseOnVariant(argUserAnalyticsMonitor);
        }
    }

    public static void ReportSkinTonePicked(IUserAnalyticsMonitor argUserAnalyticsMonitor, bool argIsIndividualFace)
    {
        // For example, true tracks "Skin Tone Picked Single Face" and false tracks "Skin Tone
        // Picked All Faces", both under c_maskTypeRoot.
        argUserAnalyticsMonitor.TrackFeature(c_maskTypeRoot,
            argIsIndividualFace ? c_skinTonePickedFaceKey : c_skinTonePickedAllFacesKey);
    }

    public static void ReportMaskModified(IUserAnalyticsMonitor argUserAnalyticsMonitor,
        IC_RetouchingMaskType argMaskType)
    {
        // Unlike mask creation, an unknown type here sends no event at all.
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
    /// Twelve mask types map to keys; any other IC_RetouchingMaskType value takes the logging
    /// branches above. The table is built once and then made immutable.
    /// </summary>
    internal static readonly IReadOnlyDictionary<IC_RetouchingMaskType, string> s_maskTypeToAnalyticsKey =
        new Dictionary<IC_RetouchingMaskType, string>
        {
            [IC_RetouchingMaskType.BlemishRemoval] = "Blemishes",
            [IC_RetouchingMaskType.DarkCirclesReduction] = "Dark Circles",
            [IC_RetouchingMaskType.FaceSkinEvening] = "Even Skin",
            [IC_RetouchingMaskType.FaceSculpting] = "Contouring",
            [IC_RetouchingMaskType.TeethWhitening] = "Teeth Whitening",
            [IC_RetouchingMaskType.EyeBrightLeftIris] = "Eye Bright Left Iris",
            [IC_RetouchingMaskType.EyeBrightLeftSclra] = "Eye Bright Left Sclera",
            [IC_RetouchingMaskType.EyeBrightRightIris] = "Eye Bright Right Iris",
            [IC_RetouchingMaskType.EyeBrightRightSclra] = "Eye Bright Right Sclera",
            [IC_RetouchingMaskType.BodySkinEvening] = "Even Skin Body",
            [IC_RetouchingMaskType.FaceSkinTone] = "Skin Tone Face",
            [IC_RetouchingMaskType.BodySkinTone] = "Skin Tone Body"
        }.ToImmutableDictionary();
}
