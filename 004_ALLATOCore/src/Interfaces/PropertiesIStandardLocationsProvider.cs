/*
 * String constants naming the trash, selects, output and capture location provider properties and
 * the capture and output destination collection options. Each value equals its constant's name
 * without the Property suffix.
 */
namespace ALLATO.Core.Interfaces
{
    public abstract class PropertiesIStandardLocationsProvider
    {
        public const string TrashLocationProviderProperty = "TrashLocationProvider";
        public const string SelectsLocationProviderProperty = "SelectsLocationProvider";

        public const string OutputLocationProviderProperty = "OutputLocationProvider";
        public const string CaptureLocationProviderProperty = "CaptureLocationProvider";

        public const string CaptureDestinationCollectionOptionProperty = "CaptureDestinationCollectionOption";
        public const string OutputDestinationCollectionOptionProperty = "OutputDestinationCollectionOption";
    }
}
