using ALLATO.Core.DestinationProcessing;
using ALLATO.ImageCoreWrapper.ImageCore;

namespace ALLATO.ImageCoreWrapper.Automation;

/// <summary>
/// Matches images to a smart-adjustments reference. Images are appended under an id, and the
/// result is read back under that id; enumerating it yields the adjustments it sets.
/// </summary>
public interface ISmartAdjustmentsCalculator : IEnumerable<SmartAdjustmentKey>, IDisposable
{
    void AppendImage(Guid argId, IImageCoreImage argImage, ICProcessSettings argProcessSettings);

    SmartAdjustmentsResult? GetResultForId(Guid argId);
}
