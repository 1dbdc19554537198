/*
 * Imports one image path into a document, with an optional GPS location and an offline flag, and
 * returns a result code together with the image.
 */
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Import.Plugins;

public interface IImageImporter
{
    (ImageImporterResult result, IImage track) ImportImage([NotNull] string imagePath,
        IBriviVelDocument document,
        [CanBeNull] GPSCoordinates argGpsLocation,
        bool argFileOffline);
}
