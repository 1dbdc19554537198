/*
 * Usage-tracking key constants for the import document and the importer feature.
 */
namespace ALLATO.Core.Import.UserAnalytics;

public static class DocumentKeys
{
    public const string Import = "Document|Import";
}

public static class FeatureKeys
{
    public const string Importer = "Feature|Importer";
}
