/*
 * Contract for querying features and whether an image type is editable.
 */
namespace ALLATO
{
    public interface ICapabilities
    {
        bool HasFeature(Feature argFeature);
        bool IsEditableImageType(int argFileClassificationMask, string argCameraMake);
    }
}
