/*
 * Usage-analytics ids, keys and values for import, held as string constants in nested static
 * classes. Several constants use a pipe to separate a prefix from the name.
 */
namespace ALLATO.Core.Import.UserAnalytics;

public static class Ids
{
    public const string Use = "Use";
    public const string FileCount = "File Count";
    public const string Sync = "Sync";
    
    public static class Catalog
    {
        public const string InsideCatalog = "ImportInsideCatalog";
        public const string ReferencedImages = "ImportReferencedImages";
    }

    public static class Performance
    {
        public const string TotalImportTimeMinutes = "Performance|Total Import Time Minutes";
    }

    public static class Picking
    {
        public const string PickedCount = "Picking|Picked Count";
        public const string UnpickedCount = "Picking|Unpicked Count";
        public const string UnpickedPercent = "Picking|Unpicked Percent";
        public const string UserInteractions = "Picking|User Interactions";
    }
    
    public static class Session
    {
        public const string ToSession = "ImportToSession";
    }
}

public static class Keys
{
    /// <summary>
    /// Both parts are constants, so the compiler concatenates them into "Document|Import|Sync".
    /// </summary>
    public const string Sync = DocumentKeys.Import + "|Sync";
}

public static class Values
{
    public const string IncludeSubfolders = "Include Subfolders";
    public const string IncludeSubfoldersKnown = "Include Subfolders Known";
    public const string WithoutSubfolders = "Without Subfolders";
    
    public const string ShowImporter = "Show Importer";
    public const string ShowImporterFinalized = "Show Importer Finalized";
}
