namespace ALLATO.Core.Import.Plugins
{
    /// <summary>
    /// How many pictures that were imported, could've been 0.
    /// </summary>
    public struct ImportResult
    {
        /// <summary>
        /// Arguments are stored as given with no range checks, so callers decide whether negative
        /// counts are allowed.
        /// </summary>
        public ImportResult(int argImportCount, int argPartialImportCount, int argFailCount, int argIncompatibleFilesCount, int argCatalogTotal)
        {
            ImportedCount = argImportCount;
            PartialImportCount = argPartialImportCount;
            FailedCount = argFailCount;
            IncompatibleFilesCount = argIncompatibleFilesCount;
            CatalogTotal = argCatalogTotal;
        }

        /// <summary>
        /// The number of pictures that was imported
        /// </summary>
        public int ImportedCount { get; }

        /// <summary>
        /// The number of pictures that was imported, but not fully, e.g. properties were injected with issues.
        /// </summary>
        public int PartialImportCount { get; }

        /// <summary>
        /// The number of pictures that failed to import.
        /// </summary>
        public int FailedCount { get; }

        /// <summary>
        /// The number of pictures that were not compatible with the versions on this PC.
        /// </summary>
        public int IncompatibleFilesCount { get; }

        /// <summary>
        /// The total number of pictures in the catalog after the import.
        /// </summary>
        public int CatalogTotal { get; }

        /// <summary>
        /// An ImportedCount of -1 marks that no import ran, which keeps it apart from a real import
        /// of zero pictures. The other counts are zero.
        /// </summary>
        public static readonly ImportResult ImportNeverStarted = new ImportResult(-1, 0, 0, 0, 0);
    }
}
