/*
 * Runs an import from start to finish on a background worker. DoImport keeps the system awake and
 * gathers candidate paths, either from an explicit list or from a file-scan task, then passes them
 * through each filter in turn. For reference imports into a catalog, it drops files the catalog
 * already references. It then hands the queue to the copy process or the reference process,
 * records analytics and may eject the source medium. Early returns give back a partly filled
 * ImportResults when the scan fails, is cancelled or finds nothing. The other public and internal
 * methods are helpers that can be called on their own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ALLATO.Core.Package;
using ALLATO.Core.Import.Statistics;
using ALLATO.Core.Import.Steps;
using ALLATO.Core.Import.UserAnalytics;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Windows;
using Microsoft.WindowsAPICodePack.ApplicationServices;

namespace ALLATO.Core.Import
{

    public static class ImportProcess
    {
        /// <summary>
        /// A pseudo destination folder meaning "import by reference". It is compared literally with
        /// ToFolder here, in PerformImport and in the analytics class.
        /// </summary>
        public const string ExternalCatalogReference = "MakeExternalCatalog:\\reference\\";

        private const int c_progressBeginning = 0;

        /// <summary>
        /// True for either of the two pseudo paths; the result reaches the import processes as
        /// argImportToCatalog.
        /// </summary>
        private static bool IsSpecialCatalogPath(string argPath)
        {
            if (!(argPath == "internalcatalog:\\originals\\"))
            {
                return argPath == "MakeExternalCatalog:\\reference\\";
            }
            return true;
        }

        /// <summary>
        /// Acts only when the document is a catalog and the destination is the reference marker;
        /// otherwise it returns the input unchanged, with the flag false and the count 0. For
        /// example, with 5 files of which 2 are already referenced, it returns a queue of 3, sets
        /// argFailedToCopy to 2 and the flag to true, and logs each skipped file.
        /// </summary>
        private static Queue<string> CheckIfFilesAlreadyExists(IImportSettings argImportSettings, Queue<string> argFiles, IEventLogger argEventLogger, out bool argImagesReferencedAlreadyByCatalog, out int argFailedToCopy)
        {
            ICatalogDocument catalogDocument = argImportSettings.GetDocument() as ICatalogDocument;
            bool success = false;
            argFailedToCopy = 0;
            if (catalogDocument != null && argImportSettings.ToFolder == "MakeExternalCatalog:\\reference\\")
            {
                Queue<string> queue = RemoveFilesAlreadyReferencedByCatalog(argFiles, catalogDocument, out success);
                // If the lookup threw (success false, queue null), the original list is kept and
                // the import goes ahead without this check.
                if (success && queue != null)
                {
                    foreach (string item in argFiles.Except(queue))
                    {
                        if (argEventLogger != null)
                        {
                            string argSecondaryText = string.Format(I18N.WARN_ABOUT_REDUNDANT_IMPORT_DETAIL ?? string.Empty, item);
                            argEventLogger.LogInfo(I18N.WARN_ABOUT_REDUNDANT_IMPORT ?? string.Empty, argSecondaryText, false);
                        }
                        argFailedToCopy++;
                    }
                    argFiles = queue;
                }
            }
            argImagesReferencedAlreadyByCatalog = success;
            return argFiles;
        }

        /// <summary>
        /// Builds the candidate queue. argReturnResults tells the caller to stop and return its
        /// results, and argCouldNotFetchDirectoryContent reports a missing or failed scan. An
        /// explicit file list takes precedence over the scan task.
        /// </summary>
        private static Queue<string> GetListOfCandidatesFiles(ImportArgs argImportArgs, BackgroundWorker argWorker, ImportImagesProgressToken argProgressToken, out bool argReturnResults, out bool argCouldNotFetchDirectoryContent, out int argFoundDuplicates)
        {
            argReturnResults = false;
            argCouldNotFetchDirectoryContent = false;
            IEnumerable<string> enumerable;
            if (argImportArgs.Files.Any())
            {
                enumerable = argImportArgs.Files;
            }
            else
            {
                IImporterGetFilesTask getFilesTask = argImportArgs.GetFilesTask;
                if (getFilesTask == null)
                {
                    argCouldNotFetchDirectoryContent = true;
                    argReturnResults = true;
                    argFoundDuplicates = 0;
                    return new Queue<string>();
                }
                // Polls in half-second waits, so cancellation is noticed quickly while the token
                // is fed the number of files found so far.
                while (!argWorker.CancellationPending && !getFilesTask.IsCompleted)
                {
                    getFilesTask.Wait(500);
                    argProgressToken.SetProgressInformation(0, getFilesTask.CandidateFiles.Count());
                }
                // Cancelled before the scan finished, so the scan is stopped and an early return
                // is flagged; the partial list is still filtered below.
                if (!getFilesTask.IsCompleted)
                {
                    getFilesTask.Stop();
                    argReturnResults = true;
                }
                // A failed scan sets both flags, which DoImport reports as
                // CouldNotFetchDirectoryContent.
                if (!getFilesTask.Result)
                {
                    argCouldNotFetchDirectoryContent = true;
                    argReturnResults = true;
                }
                argProgressToken.SetProgressInformation(0, getFilesTask.CandidateFiles.Count());
                enumerable = getFilesTask.CandidateFiles;
            }
            // Filters are chained in order, and each one receives the output of the previous one.
            foreach (IImportFileFilter fileFilter in argImportArgs.FileFilters)
            {
                enumerable = fileFilter.FilterCandidateFiles(enumerable, argWorker, argProgressToken, argImportArgs.EventLogger);
            }
            // Sums the duplicates counted by all filters, plus the count already held in the
            // arguments.
            argFoundDuplicates = argImportArgs.FileFilters.Sum((IImportFileFilter f) => f.FoundDuplicates) + argImportArgs.FoundDuplicatesCount;
            if (argWorker.CancellationPending)
            {
                argReturnResults = true;
            }
            return new Queue<string>(enumerable);
        }

        /// <summary>
        /// The finally block restores the normal execution state even if an exception escapes. The
        /// results object is created before any early return, so callers always receive one.
        /// </summary>
        internal static ImportResults DoImport(ImportArgs argImportArgs, BackgroundWorker argWorker, IImportImagesProgressSink argProgressSink)
        {
            // Keeps the system from sleeping while the import runs.
            PowerManager.SetThreadExecutionState(ExecutionStates.Continuous | ExecutionStates.SystemRequired);
            try
            {
                using ImportImagesProgressToken token = new ImportImagesProgressToken(argProgressSink);
                ImportPerformanceUserAnalytics importPerformanceUserAnalytics = new ImportPerformanceUserAnalytics();
                importPerformanceUserAnalytics.Start();
                IBriviVelDocument briviVelDocument = argImportArgs.Settings.GetDocument();
                ImportResults importResults = new ImportResultsFactory().Create(argImportArgs.Settings, argImportArgs.Settings.GetDocument());
                token.Initialize(null);
                token.IsDefined = false;
                bool returnResults;
                bool argCouldNotFetchDirectoryContent;
                int argFoundDuplicates;
                Queue<string> queue = GetListOfCandidatesFiles(argImportArgs, argWorker, token, out returnResults, out argCouldNotFetchDirectoryContent, out argFoundDuplicates);
                // Both flags together mean the scan failed; returnResults alone means the import
                // was cancelled.
                if (argCouldNotFetchDirectoryContent && returnResults)
                {
                    importResults.CouldNotFetchDirectoryContent = argCouldNotFetchDirectoryContent;
                    return importResults;
                }
                if (returnResults)
                {
                    return importResults;
                }
                if (argFoundDuplicates > 0)
                {
                    importResults.FoundDuplicates = argFoundDuplicates;
                }
                if (queue.IsNullOrEmpty())
                {
                    return importResults;
                }
                if (argImportArgs.WarnImportingEipsInCatalog)
                {
                    // Flags the results when any candidate is an EIP package according to
                    // PackageManager.
                    importResults.WarnAboutEips = queue.Any(PackageManager.IsEip);
                }
                bool argImagesReferencedAlreadyByCatalog;
                int argFailedToCopy;
                Queue<string> filteredFilePaths = CheckIfFilesAlreadyExists(argImportArgs.Settings, queue, argImportArgs.EventLogger, out argImagesReferencedAlreadyByCatalog, out argFailedToCopy);
                if (argFailedToCopy > 0)
                {
                    importResults.CopiesFailed = argFailedToCopy;
                    Log.LogLineApplication($"ImportProcess: failedTocopy: {argFailedToCopy}");
                }
                DateTime importTime = argImportArgs.Settings.ImportTime;
                bool isSpecialCatalogPath = IsSpecialCatalogPath(argImportArgs.Settings.ToFolder);
                string backupRootPath = null;
                if (argImportArgs.Settings.BackUpEnabled)
                {
                    backupRootPath = argImportArgs.Settings.BackupPath;
                }
                // A fresh copy of the filtered queue is passed, so the import process dequeues
                // from its own queue.
                importResults = PerformImport(argImportArgs, argWorker, token, briviVelDocument, importResults, argImagesReferencedAlreadyByCatalog, importTime, isSpecialCatalogPath, backupRootPath, new Queue<string>(filteredFilePaths), argImportArgs.ImportBySettings);
                // Destination details are filled in only when at least one image was copied;
                // RecentImportCollection may be null, leaving them null.
                if (importResults.ImagesCopied > 0)
                {
                    importResults.DestinationDir = argImportArgs.RecentImportCollection?.Value.Item3;
                    importResults.DestinationCollection = argImportArgs.RecentImportCollection?.Value.Item2;
                }
                importPerformanceUserAnalytics.Stop();
                importPerformanceUserAnalytics.TrackFeature(argImportArgs, importResults);
                // Ejecting happens only on this normal path; every early return above skips it.
                PostImportOperations(argImportArgs.Settings, argImportArgs.EventLogger);
                return importResults;
            }
            finally
            {
                PowerManager.SetThreadExecutionState(ExecutionStates.Continuous);
            }
        }

        /// <summary>
        /// Chooses the strategy from the destination: the reference marker references files in
        /// place, and anything else copies them. Source images are erased only in the copy case,
        /// when requested and when the source drive root has a DCIM folder.
        /// </summary>
        private static ImportResults PerformImport(ImportArgs argImportArgs, BackgroundWorker argWorker, ImportImagesProgressToken argProgressTokenImporting, IBriviVelDocument argDocument, ImportResults argResults, bool argAlreadyCheckedIfImagesReferencedByCatalog, DateTime argImportTime, bool argImportToCatalog, string argBackupRootPath, Queue<string> argListOfFiles, ImportByCopySettings argImportByCopySettings)
        {
            if (argImportArgs.Settings.ToFolder != "MakeExternalCatalog:\\reference\\")
            {
                EraseSourceImagesImporterStep eraseSourceImagesImporterStep = null;
                if (argImportByCopySettings.EraseSourceImages && IsDCIMMedia(argImportArgs.Settings.FromFolder))
                {
                    eraseSourceImagesImporterStep = new EraseSourceImagesImporterStep(SessionFileLocationsProviderFactory.DefaultInstance, argImportArgs.EventLogger);
                }
                new ImportByCopyProcess().ImportByCopy(argListOfFiles, argBackupRootPath, false, argImportToCatalog, argImportArgs.EventLogger, argDocument, eraseSourceImagesImporterStep,
                    argWorker, argImportTime, argImportArgs, argProgressTokenImporting, ref argResults);
            }
            else
            {
                new ImportByReferenceProcess().ImportByReference(argListOfFiles, argBackupRootPath, argAlreadyCheckedIfImagesReferencedByCatalog, argImportToCatalog, argDocument, argWorker, argImportTime, argImportArgs, argProgressTokenImporting, ref argResults);
            }
            return argResults;
        }

        /// <summary>
        /// Pairs each file with the next one when both have exactly the same name without extension
        /// (case-sensitive) and either has a .jpg or .jpeg extension (case-insensitive). For
        /// example, a.cr2, a.jpg, b.jpg gives [a.cr2, a.jpg] and [b.jpg, null]. Only neighbouring
        /// files are compared, so matching files must already be next to each other. Cancellation
        /// returns an empty list and discards pairs already built.
        /// </summary>
        internal static List<ImportPair> PairFiles(IEnumerable<string> argIEnumFiles, BackgroundWorker argWorker, IBriviVelDocument argDocument, DateTime argImportTime)
        {
            List<ImportPair> list = new List<ImportPair>();
            Queue<string> queue = new Queue<string>(argIEnumFiles);
            while (queue.Any())
            {
                if (argWorker.CancellationPending)
                {
                    return new List<ImportPair>();
                }
                string[] array = new string[2]
                {
                    queue.Dequeue(),
                    null
                };
                string nextFile = ((queue.Count <= 0) ? null : queue.Peek());
                if (!string.IsNullOrEmpty(nextFile) && array[0] != null && Path.GetFileNameWithoutExtension(array[0]) == Path.GetFileNameWithoutExtension(nextFile))
                {
                    string extension = Path.GetExtension(array[0]);
                    string nextExtension = Path.GetExtension(nextFile);
                    if (extension != null && (nextExtension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase) || nextExtension.Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase) || extension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase) || extension.Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        array[1] = queue.Dequeue();
                    }
                }
                list.Add(new ImportPair(argDocument, argImportTime)
                {
                    SourceFilePaths = array
                });
                if (argWorker.CancellationPending)
                {
                    return new List<ImportPair>();
                }
            }
            return list;
        }

        /// <summary>
        /// Ejects only when this was requested and the drive named by the first character of
        /// FromFolder is ejectable. Unmount and eject failures are logged; any other result is not
        /// reported.
        /// </summary>
        private static void PostImportOperations(IImportSettings argSettings, IEventLogger argEventLogger)
        {
            if (!argSettings.EjectSourceMedia || argSettings.FromFolder == null || !MediaEjector.IsEjectable(argSettings.FromFolder[0]))
            {
                return;
            }
            switch (TryEject(argSettings.FromFolder))
            {
                case MediaEjector.EjectResult.CouldNotUnMount:
                    argEventLogger?.LogError("Couldn't un-mount drive after import", "", true);
                    break;
                case MediaEjector.EjectResult.CouldNotEject:
                    argEventLogger?.LogError("Couldn't eject drive after import", "", true);
                    break;
            }
        }

        /// <summary>
        /// Asks the catalog for its known file names in each distinct source directory and joins
        /// each name with that directory's AbsoluteFileSystemPath. It then keeps the files not in
        /// that set. Matching is by exact string, and Except also collapses repeated paths into one
        /// entry. Any exception is logged and reported as a failure with a null queue.
        /// </summary>
        private static Queue<string> RemoveFilesAlreadyReferencedByCatalog(Queue<string> argFiles, ICatalogDocument argDocument, out bool argSuccess)
        {
            try
            {
                HashSet<string> directoryNames = new HashSet<string>();
                foreach (string argFile in argFiles)
                {
                    string directoryName = Path.GetDirectoryName(argFile);
                    if (directoryName != null)
                    {
                        directoryNames.Add(directoryName);
                    }
                }
                List<CrossPlatformPath> directories = new List<CrossPlatformPath>();
                foreach (string directoryName in directoryNames)
                {
                    directories.Add(new CrossPlatformPath(directoryName, false));
                }
                Dictionary<string, IEnumerable<string>> dictionary = new Dictionary<string, IEnumerable<string>>();
                foreach (CrossPlatformPath directory in directories)
                {
                    // Directories for which the document returns null are left out of the lookup.
                    IEnumerable<string> imageFileNamesForCrossplatformPath = ((BriviVelDocument)argDocument).GetImageFileNamesForCrossplatformPath(directory);
                    if (imageFileNamesForCrossplatformPath != null)
                    {
                        dictionary[directory.AbsoluteFileSystemPath] = imageFileNamesForCrossplatformPath;
                    }
                }
                HashSet<string> referencedFiles = new HashSet<string>();
                foreach (string key in dictionary.Keys)
                {
                    foreach (string fileName in dictionary[key])
                    {
                        referencedFiles.Add(Path.Combine(key, fileName));
                    }
                }
                List<string> filesNotReferenced = argFiles.Except(referencedFiles).ToList();
                Queue<string> queue = new Queue<string>();
                foreach (string file in filesNotReferenced)
                {
                    queue.Enqueue(file);
                }
                argSuccess = true;
                return queue;
            }
            catch (Exception argException)
            {
                Log.LogException(Log.TraceLevel.FatalAppShutdown, Log.TraceTag.Import, argException, "Couldnt get images already in catalog");
                argSuccess = false;
                return null;
            }
        }

        /// <summary>
        /// Gathers the distinct keywords of every variant of the image and adds them to the library
        /// in one call; variants with a null keyword list are skipped.
        /// </summary>
        public static void AddVariantKeywordsToLibrary(IImage argDestinationImage, IKeywordLibrary argKwLibrary)
        {
            HashSet<string> hashSet = new HashSet<string>();
            foreach (string item in from v in argDestinationImage.Variants.Where((IVariant v) => ((ICoreVariant)v)?.Keywords != null).SelectMany((IVariant v) => ((ICoreVariant)v).Keywords)
                                    select v)
            {
                hashSet.Add(item);
            }
            argKwLibrary.AddKeywords(hashSet);
        }

        public static IImage CreateTemporaryImageForNaming(IBriviVelDocument argDocument, string argSourceFilePath)
        {
            // Stamped with DateTime.Now instead of a caller-supplied import time.
            return TemporaryImageProvider.CreateTemporaryImage(argDocument, argSourceFilePath, DateTime.Now, ProcessingEngineHelper.CurrentVersionEngine, null, false, false);
        }

        private static MediaEjector.EjectResult TryEject(string pathRoot)
        {
            // The first character of the path is taken as the drive letter.
            return new MediaEjector(pathRoot[0]).TryEject(25, 200);
        }

        /// <summary>
        /// True when the root of the path's drive contains a DCIM directory. A null or empty path
        /// gives false, and so does access being denied to the root; other exceptions from
        /// GetDirectoryRoot propagate.
        /// </summary>
        public static bool IsDCIMMedia(string argPath)
        {
            if (argPath != null && argPath.Length > 0)
            {
                string empty = string.Empty;
                try
                {
                    empty = Directory.GetDirectoryRoot(argPath);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.LogException(Log.TraceLevel.FatalAppShutdown, Log.TraceTag.Import, ex, "Unauthorized access exception for path " + argPath + " in IsDCIMMedia");
                    return false;
                }
                return Directory.Exists(Path.Combine(empty, "DCIM"));
            }
            return false;
        }
    }
}
