/*
 * String constants naming the selects, outputs and capture collection properties, so callers can
 * refer to these properties by a shared name.
 */
namespace ALLATO.Core.Interfaces
{
	public static class PropertiesIStandardCollectionsProvider
    {
		public const string SelectsCollectionProperty = "SelectsCollection";

		public const string OutputsCollectionProperty = "OutputsCollection";

		public const string CaptureCollectionProperty = "CaptureCollection";
    }
}
