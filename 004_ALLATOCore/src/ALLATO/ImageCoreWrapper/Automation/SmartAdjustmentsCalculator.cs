using System.Collections;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.ImageCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.ImageCoreWrapper.Automation;

/// <summary>
/// Matches exposure and white balance of images to the reference a smart style carries (its
/// adjustments description). The images appended are kept by id; comparing them with the
/// reference is the engine's analysis, which its stand-in does not do, so no image gets a result
/// and a smart style adds no calculated values.
/// </summary>
public sealed class SmartAdjustmentsCalculator : ISmartAdjustmentsCalculator
{
    private readonly byte[] m_description;
    private readonly Dictionary<Guid, SmartAdjustmentsResult?> m_results = new();

    public SmartAdjustmentsCalculator(McSmartAdjustments argSmartAdjustments)
    {
        m_description = argSmartAdjustments?.GetAdjustmentsDescription() ?? new byte[0];
    }

    /// <summary>
    /// A description is usable when it holds any bytes; argContext names the caller in the log.
    /// </summary>
    public static bool IsSmartAdjustmentsByteArrayValid(byte[] argDescription, string argContext)
    {
        if (argDescription != null && argDescription.Length > 0)
            return true;
        Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.SmartAdjustments, "Invalid smart adjustments description: " + argContext);
        return false;
    }

    public void AppendImage(Guid argId, IImageCoreImage argImage, ICProcessSettings argProcessSettings)
    {
        if (argImage?.Handle == null || argImage.Handle.IsInvalid)
            throw new ImageCoreImageOperationException("No image to calculate smart adjustments for");
        m_results[argId] = null;
    }

    public SmartAdjustmentsResult? GetResultForId(Guid argId) => m_results.TryGetValue(argId, out var result) ? result : null;

    public IEnumerator<SmartAdjustmentKey> GetEnumerator()
    {
        if (!IsSmartAdjustmentsByteArrayValid(m_description, nameof(SmartAdjustmentsCalculator)))
            yield break;
        yield return SmartAdjustmentKey.kSmartAdjustmentKey_Exposure;
        yield return SmartAdjustmentKey.kSmartAdjustmentKey_WhiteBalance;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
        m_results.Clear();
    }
}
