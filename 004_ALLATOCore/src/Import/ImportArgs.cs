/*
 * Holds everything one import run needs: settings, a queue of files, the file system, helper
 * providers, sort order, optional logging and abort handling, and the filters each file must pass.
 * The full constructor copies the files into a new queue and substitutes default auto-adjust
 * parameters for null. It builds FileFilters last, because the duplicate filter reads Settings and
 * Files.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Import.DuplicatesChecking;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.FileSystem;

namespace ALLATO.Core.Import
{
    public class ImportArgs
    {
        public readonly IImportFileFilter[] FileFilters;
        public readonly IImportSettings Settings;
        public readonly IFileSystem FileSystem;
        /// <summary>
        /// A new queue built from the input sequence, so the caller's collection is not shared.
        /// </summary>
        public readonly Queue<string> Files;
        /// <summary>
        /// Lazy, so the destination is resolved only when first read; it is null when the caller
        /// passes none.
        /// </summary>
        public readonly System.Lazy<(IImportedCollection Collection, IImportedImageConsumerCollection DstCollection, string DstDir)> RecentImportCollection;
        public readonly IImportHelperFunctionsProvider FunctionsProvider;
        public readonly IEventLogger EventLogger;
        public readonly AutoAdjustParameters AutoAdjustSettings;
        public readonly SortedOrder SortedOrder;
        public readonly bool IsAscending;
        public readonly IAbortErrorMessageHandler AbortMessageHandler;
        public readonly IImporterGetFilesTask GetFilesTask;

        public readonly bool WarnImportingEipsInCatalog;
        public readonly bool PairRawAndJpg;

        public readonly int FoundDuplicatesCount;
        public readonly ImportByCopySettings ImportBySettings;

        public readonly MetadataProvider MetadataProvider;

        /// <summary>
        /// Chains to the full constructor with no duplicates manager and no picked-images filter,
        /// so FileFilters is always empty for this overload; found duplicates stay at zero.
        /// </summary>
        public ImportArgs(IImportSettings argSettings, IEnumerable<string> argFiles, IFileSystem argFileSystem, IImportHelperFunctionsProvider argFunctionsProvider, MetadataProvider argMetadataProvider,
            System.Lazy<(IImportedCollection Collection, IImportedImageConsumerCollection DstCollection, string DstDirName)> argRecentImport = null, IEventLogger argLogger = null, IAbortErrorMessageHandler argAbortMessageHandler = null,
            AutoAdjustParameters argAutoAdjustSettings = null, SortedOrder argOrder = SortedOrder.filename, bool argIsAscending = true,
            IImporterGetFilesTask argGetFilesTask = null, bool argWarnImportingEipsInCatalog = false, bool argPairRawAndJpg = false)
            : this(null, argSettings, argFiles, argFileSystem, argFunctionsProvider, new ImportByCopySettings(false), argAutoAdjustSettings, argMetadataProvider, null, argRecentImport, argLogger, argAbortMessageHandler,
                argOrder, argIsAscending, argGetFilesTask, argWarnImportingEipsInCatalog, argPairRawAndJpg)
        {
        }

        public ImportArgs(IDuplicatesCheckManager argDuplicatesManager, IImportSettings argSettings,
            IEnumerable<string> argFiles, IFileSystem argFileSystem,
            IImportHelperFunctionsProvider argFunctionsProvider, ImportByCopySettings argImportBySettings,
            AutoAdjustParameters argAutoAdjustSettings, MetadataProvider argMetadataProvider,
            PickedImagesImportFileFilter argPickedImagesImportFileFilter,
            System.Lazy<(IImportedCollection Collection, IImportedImageConsumerCollection DstCollection,
                string DstDirName)> argRecentImport = null, IEventLogger argLogger = null,
            IAbortErrorMessageHandler argAbortMessageHandler = null,
            SortedOrder argOrder = SortedOrder.filename, bool argIsAscending = true,
            IImporterGetFilesTask argGetFilesTask = null, bool argWarnImportingEipsInCatalog = false,
            bool argPairRawAndJpg = false, int argFoundDuplicates = 0)
        {
            Settings = argSettings;
            FileSystem = argFileSystem;
            Files = new Queue<string>(argFiles);
            RecentImportCollection = argRecentImport;
            AutoAdjustSettings = argAutoAdjustSettings ?? AutoAdjustParameters.NewDefault();

            FunctionsProvider = argFunctionsProvider;
            ImportBySettings = argImportBySettings;
            EventLogger = argLogger;
            SortedOrder = argOrder;
            IsAscending = argIsAscending;
            AbortMessageHandler = argAbortMessageHandler;
            GetFilesTask = argGetFilesTask;
            WarnImportingEipsInCatalog = argWarnImportingEipsInCatalog;
            PairRawAndJpg = argPairRawAndJpg;
            FoundDuplicatesCount = argFoundDuplicates;
            MetadataProvider = argMetadataProvider;
            // Must run after Settings and Files are assigned, since CreateDuplicateFilterIfNeeded
            // reads both.
            FileFilters = CreateFileFilters(argDuplicatesManager, argPickedImagesImportFileFilter);
        }

        /// <summary>
        /// The picked-images filter, if given, comes before the duplicate filter in the array; when
        /// neither applies, an empty array is returned, not null.
        /// </summary>
        private IImportFileFilter[] CreateFileFilters(IDuplicatesCheckManager argDuplicatesManager,
            PickedImagesImportFileFilter argPickedImagesImportFileFilter)
        {
            var fileFilters = new List<IImportFileFilter>();

            if (argPickedImagesImportFileFilter != null)
            {
                fileFilters.Add(argPickedImagesImportFileFilter);
            }

            var dupFilter = CreateDuplicateFilterIfNeeded(argDuplicatesManager);
            if (dupFilter != null)
            {
                fileFilters.Add(dupFilter);
            }

            return fileFilters.ToArray();
        }

        /// <summary>
        /// Returns a filter only when a manager exists and Settings.IgnoreDuplicates is on. Worked
        /// cases: three files with the check already completed gives null; three files with the
        /// check unfinished gives a filter; zero files always gives a filter.
        /// </summary>
        private IImportFileFilter CreateDuplicateFilterIfNeeded(IDuplicatesCheckManager argDuplicatesManager)
        {
            if (argDuplicatesManager == null || !Settings.IgnoreDuplicates)
            {
                return null;
            }

            if (Files?.Any() ?? false)
            {
                if (!argDuplicatesManager.DuplicateCheckCompleted)
                {
                    return new DuplicatesCheckImportFileFilter(argDuplicatesManager);
                }
            }
            else
            {
                return new DuplicatesCheckImportFileFilter(argDuplicatesManager);
            }

            return null;
        }
    }
}
