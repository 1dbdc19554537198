/*
 * Record holding importer choices to persist: source folder, file picks as pick-all flag plus
 * include/exclude set, per-key variant settings.
 */
using System.Collections.Generic;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.Import.Persistence
{
    public record SerializableImporterViewModelState(
        string ImportFromFolder,
        bool PickAll,
        IncludeExcludeSet<string> PickedFiles,
        Dictionary<string, SerializableVariantImporterSettings> AdjustedVariants
    );
}
