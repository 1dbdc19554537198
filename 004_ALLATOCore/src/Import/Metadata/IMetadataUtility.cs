/*
 * Applies metadata from settings to a core image and returns a bool.
 */
namespace ALLATO.Core.Import.Metadata;

public interface IMetadataUtility
{
    bool ApplyMetadataFromSettings(ICoreImage argImage);
}
