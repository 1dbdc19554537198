/*
 * Contract for reviewing image batches, on request or at capture, and for resetting an image or
 * repopulating its face data.
 */
namespace ALLATO.Core;

public interface IAssistedReviewManager
{
    bool IsBusy { get; }

    void ReviewImages(IImage[] argImages);

    void ReviewImagesOnCapture(IImage[] argImages);

    void ResetImage(IImage argImage);

    void RepopulateFaceData(IImage argImage);
}
