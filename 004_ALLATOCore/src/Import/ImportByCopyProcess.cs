/*
 * Imports files by copying them through a producer and consumer pipeline. The source files are
 * paired and then sorted on the calling thread, either by file name or by a metadata comparer. A
 * background naming thread then resolves each pair's destination subfolder and a clash-free file
 * name, checking per-folder caches of taken names, and adds each ready pair to a blocking
 * collection. Importer threads, one per processor, consume that collection; the last one starts
 * only after the naming thread has been joined. The per-thread results are then summed into the
 * caller's totals, and one source-folder-to-sidecar dictionary is shared by the naming code and
 * every importer.
 */
namespace ALLATO.Core.Import;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using ALLATO.Common;
using ALLATO.Core.Import.Image;
using ALLATO.Core.Import.Persistence;
using ALLATO.Core.Import.Statistics;
using ALLATO.Core.Import.Steps;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.Package;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

internal class ImportByCopyProcess
{
    private const int c_progressBeginning = 0;

    /// <summary>
    /// Copy images from location to destination
    /// </summary>
    /// <param name="argFiles">files to import</param>
    /// <param name="argBackupRootPath">Backup root path where to copy the images</param>
    /// <param name="argAlreadyCheckedIfImagesReferencedByCatalog">is files location already checked for image assignment were done to catalog</param>
    /// <param name="argImportToCatalog">variable to determine to use predefined naming token nextfid when renaming Images</param>
    /// <param name="argEventLogger">if not null then use this logger</param>
    /// <param name="argDocument">The document to import to</param>
    /// <param name="argEraseStep">The step to erase the images after a successful import</param>
    /// <param name="argWorker">The background worker</param>
    /// <param name="argImportTime">the time of the import</param>
    /// <param name="argImporterArgs">Where to import</param>
    /// <param name="argProgressTokenImporting">Keeps track of the progress</param>
    /// <param name="argResults">Tthe results of the import</param>
    public void ImportByCopy(
        IEnumerable<string> argFiles,
        string argBackupRootPath,
        bool argAlreadyCheckedIfImagesReferencedByCatalog,
        bool argImportToCatalog,
        IEventLogger argEventLogger,
        IBriviVelDocument argDocument,
        EraseSourceImagesImporterStep argEraseStep,
        BackgroundWorker argWorker,
        DateTime argImportTime,
        ImportArgs argImporterArgs,
        ImportImagesProgressToken argProgressTokenImporting,
        ref ImportResults argResults)
    {
        // One importer thread per logical processor; the array must hold exactly this many slots,
        // because PreapareAndRunImporterThreads fills indices 0 to n-2 first and index n-1 last.
        // On a one-processor machine the first loop there runs zero times, and the single importer
        // starts only after naming has finished.
        int threadsNumber = Environment.ProcessorCount;
        ImageImportingThread[] importerThreadsArray = new ImageImportingThread[threadsNumber];

        // Shared between the naming thread, which locks it while resolving originals folders, and
        // every ImageImporter built below.
        Dictionary<string, string> sourceDirToSidecarPath = new Dictionary<string, string>();

        // Unbounded queue: the naming thread is the only producer, and CompleteAdding on it is
        // what lets the importers' consuming enumerations end.
        BlockingCollection<ImportPair> buffer = new BlockingCollection<ImportPair>();
        // Each ImportPair carries up to two source paths, at index 0 and index 1, which the naming
        // step below treats as a main file and its companion.
        List<ImportPair> listPairs = ImportProcess.PairFiles(argFiles, argWorker, argDocument, argImportTime);

        // The progress total is the number of input files, not the number of pairs, so it is set
        // before any pair is named or imported.
        argProgressTokenImporting.SetProgressInformation(c_progressBeginning, argFiles.Count());
        argProgressTokenImporting.IsDefined = true;

        // Sorts the pairs synchronously and then starts the naming thread; it returns null,
        // without sorting, if cancellation was already pending.
        Thread namingGeneratorThread = ImportByCopyProcess.OrderFilesAndResolveNamesAndPaths(
                   listPairs,
                   argImporterArgs.Settings,
                   argBackupRootPath,
                   argDocument,
                   argImporterArgs,
                   argImporterArgs.SortedOrder,
                   argImporterArgs.IsAscending,
                   argWorker,
                   sourceDirToSidecarPath,
                   argImportTime,
                   argEventLogger,
                   buffer);

        // The import still runs when a naming thread exists, even if cancellation arrived after it
        // started, because that thread completes the buffer on cancellation and the consumers then
        // drain and stop.
        if (!argWorker.CancellationPending || namingGeneratorThread != null)
        {
            // A factory rather than a single instance, so each importer thread gets its own
            // ImageImporter; all of them share argEraseStep and sourceDirToSidecarPath. The
            // document passed in is taken from argImporterArgs.Settings, not from argDocument.
            Func<ImageImporter> createImageImporter = () =>
                new ImageImporter(
                    argImporterArgs.Settings.GetDocument(),
                    argImporterArgs.FileSystem,
                    argImporterArgs.FunctionsProvider,
                    argEraseStep,
                    argImporterArgs.Settings,
                    argImportToCatalog,
                    argBackupRootPath,
                    argAlreadyCheckedIfImagesReferencedByCatalog,
                    argImportTime,
                    sourceDirToSidecarPath,
                    argImporterArgs.AutoAdjustSettings,
                    argImporterArgs.MetadataProvider,
                    argImporterArgs.RecentImportCollection?.Value,
                    argImporterArgs.EventLogger);

            // Blocks until every importer thread has finished, so the Results read below are no
            // longer being written.
            var threads = PreapareAndRunImporterThreads(
                argWorker,
                namingGeneratorThread,
                threadsNumber,
                importerThreadsArray,
                buffer,
                createImageImporter,
                argImporterArgs.AbortMessageHandler,
                argProgressTokenImporting);

            // Counts are added onto whatever argResults already held; for example, two threads
            // that copied 3 and 4 images add 7 to ImagesCopied.
            for (int i = 0; i < threadsNumber; i++)
            {
                ImportResults importResults = threads[i].Results;
                argResults.BackupsFailed += importResults.BackupsFailed;
                argResults.CopiesFailed += importResults.CopiesFailed;
                argResults.DeletesFailed += importResults.DeletesFailed;
                argResults.ImagesCopied += importResults.ImagesCopied;
                argResults.FoundDuplicates += importResults.FoundDuplicates;
            }
        }
        else
        {
            // Cancelled before any naming thread started: the totals are overwritten with zero
            // instead of being accumulated.
            argResults.BackupsFailed = 0;
            argResults.CopiesFailed = 0;
            argResults.DeletesFailed = 0;
            argResults.ImagesCopied = 0;
            argResults.FoundDuplicates = 0;
        }
    }

    /// <summary>
    /// Starts argThreadsNumber - 1 consumers at once, waits for the naming thread, then starts the
    /// last consumer and joins them all. While naming runs, at most n-1 importers compete with it
    /// for processors. argThreadsNumber must be at least 1, or the last slot index becomes -1.
    /// </summary>
    internal static ImageImportingThread[] PreapareAndRunImporterThreads(
        BackgroundWorker argWorker,
        Thread argNamingGeneratorThread,
        int argThreadsNumber,
        ImageImportingThread[] argImporterThreadsArray,
        BlockingCollection<ImportPair> argSortedPairs,
        Func<ImageImporter> argCreateImageImporter,
        IAbortErrorMessageHandler argAbortMessageHandler,
        ImportImagesProgressToken argProgressToken)
    {
        var imageThreadArray = argImporterThreadsArray;

        // Each consumer enumerates the same BlockingCollection through GetConsumingEnumerable, so
        // each pair is removed by exactly one thread. An enumerator blocks while the queue is
        // empty and ends once adding is completed and the queue is drained.
        for (int i = 0; i < argThreadsNumber - 1; i++)
        {
            ImageImporter importer = argCreateImageImporter();

            imageThreadArray[i] = new ImageImportingThread(importer, argSortedPairs.GetConsumingEnumerable(), argProgressToken, argAbortMessageHandler, argWorker);
            imageThreadArray[i].Start();
        }

        // Joining here means every pair has been added and the buffer completed before the last
        // importer starts.
        if (argNamingGeneratorThread != null)
        {
            argNamingGeneratorThread.Join();
        }

        ImageImporter lastImporter = argCreateImageImporter();
        ImageImportingThread lastImporterThread = new ImageImportingThread(
            lastImporter, argSortedPairs.GetConsumingEnumerable(), argProgressToken, argAbortMessageHandler, argWorker);
        imageThreadArray[argThreadsNumber - 1] = lastImporterThread;

        lastImporterThread.Start();

        // All threads, the early ones and the last one, are joined before the array is returned,
        // so callers may read each thread's Results directly.
        for (int i = 0; i < argThreadsNumber; i++)
        {
            imageThreadArray[i].Join();
        }

        return imageThreadArray;
    }

    /// <summary>
    /// Sorts argListPairs in place on the calling thread, then starts and returns the naming
    /// thread, which fills and completes buffer. The two taken-name dictionaries are captured by
    /// the local function and used only on that thread, so they need no locking.
    /// </summary>
    internal static Thread OrderFilesAndResolveNamesAndPaths(
        List<ImportPair> argListPairs,
        IImportSettings argImportSettings,
        string? argBackupRootPath,
        [NotNull] IBriviVelDocument argDocument,
        ImportArgs argImportArgs,
        SortedOrder argSortedOrder,
        bool argIsAscending,
        BackgroundWorker argWorker,
        Dictionary<string, string> argSourceToSideCar,
        DateTime argImportTime,
        IEventLogger? argEventLogger,
        BlockingCollection<ImportPair> buffer)
    {
        // Key is the destination folder, or for the originals placeholder that placeholder plus
        // the source folder; the value holds full paths already present or already reserved.
        // Entries are filled lazily on first use and then grow as names are handed out.
        Dictionary<string, CaseInsensitiveHashset> takenNamesForFolder = new Dictionary<string, CaseInsensitiveHashset>();
        Dictionary<string, CaseInsensitiveHashset> takenNamesForBackupFolder = new Dictionary<string, CaseInsensitiveHashset>();

        // Returning null here skips both the sort and the thread; the caller then resets the
        // results to zero.
        if (argWorker.CancellationPending)
        {
            return null;
        }

        // sort files first
        if (argSortedOrder == SortedOrder.filename || argSortedOrder == SortedOrder.manual)
        {
            //// Enough sorting
            argListPairs.Sort((a, b) => ImporterSorterFileName(a, b, argIsAscending));
        }
        else
        {
            // Get the sorting criteria
            argListPairs.Sort((a, b) => ImporterSorterOnMetadata(a, b, argSortedOrder, argIsAscending));
        }

        // A background thread does not keep the process alive if the application exits while
        // naming is still running.
        var namingThread = new Thread(BackgroundSortingProcess) { IsBackground = true, Priority = ThreadPriority.Normal };
        namingThread.Start();
        return namingThread; // we need this so we can wait for the thread to join

        // Runs on the naming thread: it names each pair in sorted order and enqueues it, so
        // importers can start copying early pairs while later ones are still being named.
        void BackgroundSortingProcess()
        {
            IImportHelperFunctionsProvider functions = argImportArgs.FunctionsProvider;
            // Read once and passed to every subfolder and naming token evaluation, so all files in
            // this import see the same clipboard value.
            string clipboardDataForNamingToken = functions.RetrieveClipBoardDataForNamingToken();

            // Key is destination folder including the subfolder from token parsing, value can be null for whole folder or hashset with actual file names from the folder

            for (int i = 0; i < argListPairs.Count; i++)
            {
                // Completes the buffer before leaving the loop so the consumers stop waiting;
                // pairs not yet named are never enqueued.
                if (argWorker.CancellationPending)
                {
                    buffer.CompleteAdding();
                    break;
                }

                ImportPair importPair = argListPairs[i];
                string?[] filePaths = importPair.SourceFilePaths;
                // Slot 0 is the main file and slot 1 is the paired companion; a slot left null
                // means that file gets no destination.
                string?[] destFileNames = new string?[2];
                string?[] destSubPaths = new string?[2];

                // see if all the destination folders already exist vis a vis subfolder token or path tokens
                for (int filePairIndex = 0; filePairIndex < 2; filePairIndex++)
                {
                    // A null path at index 0 or 1 ends the inner loop; a single-file pair
                    // therefore only fills slot 0.
                    if (filePaths[filePairIndex] == null)
                    {
                        break;
                    }

                    // Slot 0 uses TempImage and slot 1 uses TempImage2; if that image is missing,
                    // the slot is skipped and its name stays null.
                    BriviVelImage? tempImage = filePairIndex == 0 ? importPair.TempImage : importPair.TempImage2;
                    if (tempImage == null)
                    {
                        continue;
                    }

                    // Loads the image's saved state, keyed by its id string, before the subfolder
                    // and name tokens are evaluated from that image.
                    argImportArgs.MetadataProvider?.LoadImageState(tempImage, ImporterViewModelStateSerializer.CreateImageIdString(tempImage));

                    // get Subfolder for current image from tokens (Subfolder) if any
                    if (argImportSettings.ToFolder != "internalcatalog:\\originals\\")
                    {
                        // Subfolder tokens are not evaluated when importing into the catalog's
                        // originals placeholder, so that slot's subpath stays null.
                        destSubPaths[filePairIndex] = functions.RetrieveSubfolderPathForImportImage(tempImage, clipboardDataForNamingToken);
                    }

                    // An empty or null subpath means the file goes directly into ToFolder.
                    string currentDestinationPath = string.IsNullOrEmpty(destSubPaths[filePairIndex])
                                                      ? argImportSettings.ToFolder
                                                      : Path.Combine(argImportSettings.ToFolder, destSubPaths[filePairIndex]!);

                    //See if subfolder token has created the directory already and otherwise prepare to also create it in the backup location
                    try
                    {
                        // The originals placeholder is not a real directory and is never created;
                        // a creation failure is only logged, and naming continues.
                        if (currentDestinationPath != "internalcatalog:\\originals\\" && !Directory.Exists(currentDestinationPath))
                        {
                            Directory.CreateDirectory(currentDestinationPath);
                        }
                    }
                    catch (Exception)
                    {
                        Log.LogLineAndDebugFail("Couldn't create import DestinationPath: " + currentDestinationPath);
                    }

                    // Get the cached hashset of our destination path, but if it doesn't exist then create it just-in-time
                    // The originals placeholder resolves to a dated folder per source folder, so the source folder is part of the key.
                    string takenNamesKey = currentDestinationPath == "internalcatalog:\\originals\\"
                                               ? currentDestinationPath + "|" + (Path.GetDirectoryName(filePaths[filePairIndex]!) ?? string.Empty)
                                               : currentDestinationPath;
                    // The folder is listed only the first time its key is seen. Later files reuse
                    // the same set, which already contains the names reserved earlier in this run,
                    // so two sources that both resolve to "Beach.jpg" become "Beach.jpg" and
                    // "Beach_1.jpg" before either file is copied.
                    if (!takenNamesForFolder.TryGetValue(takenNamesKey, out CaseInsensitiveHashset? destinationDirectoryContents))
                    {
                        /// currentDestinationPath is folder plus subfolder case
                        destinationDirectoryContents = ImportByCopyProcess.GetTakenNamesInDestinationFolder(
                            argImportSettings,
                            argDocument,
                            argSourceToSideCar,
                            argImportTime,
                            filePaths[filePairIndex]!,
                            currentDestinationPath);

                        // Store the destinationDirectoryContents for future files
                        takenNamesForFolder.Add(takenNamesKey, destinationDirectoryContents);
                    }

                    string? backupDirectory = null;
                    // With backup off, a fresh empty set is used and never cached, so backup names
                    // never restrict the choice.
                    CaseInsensitiveHashset backupDirectoryContents = new CaseInsensitiveHashset();
                    if (argImportSettings.BackUpEnabled && argBackupRootPath != null)
                    {
                        // Backup can have a subfolder token too! so: Backuppath + Subfolder
                        backupDirectory = string.IsNullOrEmpty(destSubPaths[filePairIndex])
                                              ? argBackupRootPath
                                              : Path.Combine(argBackupRootPath, destSubPaths[filePairIndex]!);

                        // If the backup directory doesn't exist, we need to create it to be able to write to it.
                        ImportByCopyProcess.CreateBackupDirectoryIfNecessary(backupDirectory);

                        // Backup listings are cached per backup directory in the same lazy way as
                        // the destination listings.
                        if (!takenNamesForBackupFolder.TryGetValue(backupDirectory, out backupDirectoryContents))
                        {
                            backupDirectoryContents = ImportByCopyProcess.GetTakenNamesInBackupFolder(backupDirectory);
                            takenNamesForBackupFolder.Add(backupDirectory, backupDirectoryContents);
                        }
                    }

                    // Packaging applies only to catalog documents; any other document type always
                    // imports without packaging.
                    var importToPackage = argDocument.DocumentType is BriviVelDocumentType.Catalog ? argImportSettings.ImportToPackage : PackagingOption.Never;

                    // if we are importing a pair and the counter was used for the first file name then remove 1 to increment with same id
                    if (filePairIndex == 1 && argImportArgs.PairRawAndJpg)
                    {
                        // For the companion file of a paired raw and jpg, the document's naming
                        // counter is stepped back by one increment before naming, as the existing
                        // comment explains. This changes document state from the naming thread.
                        argDocument.ImportNamingCounter -= argDocument.ImportNamingCounterIncrement;
                    }

                    // Returns null when no usable name exists; the slot then stays null, and the
                    // pair is dropped below if neither slot got a name.
                    destFileNames[filePairIndex] = ImportByCopyProcess.GetDestinationFileNameOnHashsets(
                        tempImage,
                        currentDestinationPath,
                        backupDirectory,
                        filePaths[filePairIndex]!,
                        argDocument,
                        importToPackage,
                        functions,
                        destinationDirectoryContents,
                        backupDirectoryContents,
                        argSourceToSideCar,
                        argImportTime,
                        argEventLogger,
                        clipboardDataForNamingToken);
                }

                importPair.DestFileNames = destFileNames;
                importPair.DestSubPaths = destSubPaths;
                // Counted as raw plus jpeg only when the companion path exists and a name was
                // actually resolved for it.
                importPair.IsRawPlusJpeg = filePaths[1] != null && destFileNames[1] != null;

                // Pairs for which neither file got a destination name are never queued, so the
                // importers never see them.
                if (importPair.DestFileNames[0] != null || importPair.DestFileNames[1] != null)
                {
                    buffer.Add(importPair);
                }
            }

            // Reached after the last pair has been added, or after a cancellation break; it ends
            // the consumers' enumerations once the queue has drained.
            buffer.CompleteAdding();
        }
    }

    /// <summary>
    /// A null path is ignored; any failure to create the directory is logged and swallowed, so
    /// naming goes on against a folder that may not exist.
    /// </summary>
    private static void CreateBackupDirectoryIfNecessary(string? argBackupPath)
    {
        try
        {
            if (argBackupPath != null && !Directory.Exists(argBackupPath))
            {
                Directory.CreateDirectory(argBackupPath);
            }
        }
        catch (Exception)
        {
            Log.LogLineAndDebugFail("Couldn't create import BackupPath: " + (argBackupPath ?? "null"));
        }
    }

    /// <summary>Get a hashset of taken names, in order to compare to new potential files names to prevent name clashes</summary>
    /// <param name="argImportSettings">The settings</param>
    /// <param name="argDocument">The document</param>
    /// <param name="argSourceToSideCar">The dictionary</param>
    /// <param name="argImportTime">The import time</param>
    /// <param name="argSourceFilePath">the source</param>
    /// <param name="argDestinationPath">the destination</param>
    /// <returns>The hashset</returns>
    private static CaseInsensitiveHashset GetTakenNamesInDestinationFolder(IImportSettings argImportSettings, IBriviVelDocument argDocument, Dictionary<string, string> argSourceToSideCar, DateTime argImportTime, string argSourceFilePath, string argDestinationPath)
    {
        // The set holds full file paths, not bare names, matching the full paths that
        // GetDestinationFileNameOnHashsets builds and checks.
        CaseInsensitiveHashset hashSet = new CaseInsensitiveHashset();
        // For the external reference target nothing is listed, and the empty set lets every
        // generated name pass the folder check.
        if (argImportSettings.ToFolder != "MakeExternalCatalog:\\reference\\")
        {
            ICatalogDocument? catalogDocument = argDocument as ICatalogDocument;
            // Session documents, and any catalog folder other than the originals placeholder, are
            // handled by listing the existing files in the resolved destination folder.
            if ((argDocument is ISessionDocument) || argImportSettings.ToFolder != "internalcatalog:\\originals\\")
            {
                // use ordinary catalog and sessions source folder hashset that is initialized when pressing import button
                if (Directory.Exists(argDestinationPath))
                {
                    // Only top-level files are listed; subfolders and their contents are not taken
                    // into account.
                    string[] destinationFiles = Directory.GetFiles(argDestinationPath);
                    foreach (string destinationFilePath in destinationFiles)
                    {
                        hashSet.Add(destinationFilePath);
                    }
                }
            }
            else if (catalogDocument != null && argImportSettings.ToFolder == "internalcatalog:\\originals\\")
            {
                // find source path to sidecar
                var argSourcePathDir = Path.GetDirectoryName(argSourceFilePath);
                // A source path with no directory part yields an empty set.
                if (argSourcePathDir == null)
                {
                    return hashSet;
                }

                string originalsSubPath;
                // The dictionary is also handed to every ImageImporter, and the lock serialises
                // the lookup and the creation of the sidecar folder for this source folder.
                lock (argSourceToSideCar)
                {
                    // A sidecar entry already recorded for this source folder returns an empty set
                    // without listing the dated originals folder.
                    if (argSourceToSideCar.TryGetValue(argSourcePathDir, out _))
                    {
                        return hashSet;
                    }

                    // create originals folder for catalog
                    originalsSubPath = SideCarHelper.CreateSideCarDirectory(argDocument, argSourceFilePath, argSourceToSideCar, argImportTime);
                }

                // Builds the dated originals folder for this source folder; its existing files
                // seed the taken set so new names avoid them.
                string importOriginalsSubPath =
                    CatalogFileLocationsProvider.GetImportDateDirectory(
                        CatalogFolderPaths.OriginalsDirectory(argDocument.FolderPath), originalsSubPath);
                if (Directory.Exists(importOriginalsSubPath))
                {
                    string[] destinationFiles = Directory.GetFiles(importOriginalsSubPath);
                    foreach (string destinationFilePath in destinationFiles)
                    {
                        hashSet.Add(destinationFilePath);
                    }
                }
            }
            else
            {
                // Reached for a catalog-like document that is not an ICatalogDocument; nothing is
                // listed, and an empty set is returned.
                Log.LogLine(
                    Log.TraceLevel.Error,
                    Log.TraceTag.Importing,
                    "There is a new kind of document? Or was the document null?");
            }
        }

        return hashSet;
    }

    /// <summary>
    /// Missing or null directories give an empty set, so every candidate backup name counts as
    /// free.
    /// </summary>
    private static CaseInsensitiveHashset GetTakenNamesInBackupFolder(string argBackupDir)
    {
        CaseInsensitiveHashset hashSet = new CaseInsensitiveHashset();
        if (argBackupDir != null && Directory.Exists(argBackupDir))
        {
            string[] backupFiles = Directory.GetFiles(argBackupDir);
            foreach (string destinationFilePath in backupFiles)
            {
                hashSet.Add(destinationFilePath);
            }
        }

        return hashSet;
    }

    /// <summary>
    /// Descending order is obtained by negating the ascending result, so ties (0) stay ties.
    /// </summary>
    private static int ImporterSorterOnMetadata(ImportPair argX, ImportPair argY, SortedOrder argSortedOrder, bool argIsAscending)
    {
        int retVal = ImporterSorterOnMetadataAscending(argX, argY, argSortedOrder);

        if (!argIsAscending)
        {
            retVal = -retVal;
        }

        return retVal;
    }

    /// <summary>
    /// Metadata orders compare only each pair's TempImage, so the companion file never affects the
    /// order.
    /// </summary>
    private static int ImporterSorterOnMetadataAscending(ImportPair argX, ImportPair argY, SortedOrder argSortedOrder)
    {
        switch (argSortedOrder)
        {
            case SortedOrder.filename:
            case SortedOrder.manual:
                return ImporterSorterAscendingFileName(argX, argY);

            case SortedOrder.date:
                return SortImageBase.MetadataDateComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.rating:
                return SortImageBase.PrimaryVariantRatingComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.iso:
                return SortImageBase.MetadataISOComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.size:
                return SortImageBase.FileSizeComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.colorTag:
                return SortImageBase.PrimaryVariantColorTagComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.processState:
                return SortImageBase.PrimaryVariantProcessedComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.width:
                return SortImageBase.MetadataWidthComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.cameraLens:
                return SortImageBase.MetadataLensComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.focalLength:
                return SortImageBase.MetadataFocalLengthComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.aperture:
                return SortImageBase.MetadataApertureComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.shutterSpeed:
                return SortImageBase.MetadataShutterSpeedComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.extension:
                return SortImageBase.ExtensionComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.height:
                return SortImageBase.MetadataHeightComparer.Compare(argX.TempImage, argY.TempImage);

            case SortedOrder.SequenceId:
                return SortImageBase.MetadataSequenceIdComparer.Compare(argX.TempImage, argY.TempImage);

            default:
                // Reached only for a SortedOrder value with no case above; the exception comes out
                // of the List.Sort call.
                throw new ArgumentOutOfRangeException("argSortedOrder");
        }
    }

    private static int ImporterSorterFileName(ImportPair argX, ImportPair argY, bool argIsAscending)
    {
        int retVal = ImporterSorterAscendingFileName(argX, argY);

        if (!argIsAscending)
        {
            retVal = -retVal;
        }

        return retVal;
    }

    /// <summary>
    /// Three levels: a logical comparison of the names without extension, then an ordinal
    /// comparison of those names, then an ordinal comparison of the full paths. Equal names in
    /// different folders therefore still order deterministically; for example, "C:\x\a.jpg" sorts
    /// before "C:\y\a.jpg".
    /// </summary>
    private static int ImporterSorterAscendingFileName(ImportPair argX, ImportPair argY)
    {
        // compare filenames
        var xName = Path.GetFileNameWithoutExtension(argX.MainFilePath);
        var yName = Path.GetFileNameWithoutExtension(argY.MainFilePath);
        var retVal = 0;

        // The logical comparison is skipped only when both names are null or empty; the ordinal
        // steps below still run.
        if (!(string.IsNullOrEmpty(xName) && string.IsNullOrEmpty(yName)))
        {
            retVal = StringLogicalComparer.CompareStrings(xName, yName);
        }

        if (retVal == 0)
        {
            retVal = string.CompareOrdinal(xName, yName);
        }

        // compare full paths
        return retVal == 0 ? string.CompareOrdinal(argX.MainFilePath, argY.MainFilePath) : retVal;
    }

    /// <summary>
    /// Gets a base name from the namer, then tries base, base_1, base_2 and so on, each with the
    /// chosen extension. The first candidate free in both the destination and the backup set is
    /// reserved in both and returned. It returns null for a missing image, for an invalid path, or
    /// when all candidates are taken.
    /// </summary>
    private static string? GetDestinationFileNameOnHashsets(
        [CanBeNull] IImage? argImage,
        string argDestinationPath,
        string? argBackupPath,
        string argSourceFilePath,
        IBriviVelDocument argDocument,
        PackagingOption argImportToPackage,
        IImportNamer argNamingManager,
        HashSet<string> argTakenNames,
        HashSet<string> argTakenNamesOnBackup,
        Dictionary<string, string> argSourceDirToSidecarPath,
        DateTime argImportTime,
        IEventLogger? argEventLogger,
        string argClipboardData)
    {
        if (argImage == null)
        {
            return null;
        }

        // The extension keeps its leading dot and is taken from the source file, not from the
        // generated name.
        string extension = Path.GetExtension(argSourceFilePath);

        string destinationFileName = argNamingManager.RetrieveNameForImportImage(argDestinationPath, argImage, argClipboardData);

        // For example, with base "Beach" and "Beach.jpg" already taken, the next loop pass tries
        // "Beach_1.jpg"; suffixes run up to _99998.
        for (int i = 0; i < 99999; i++)
        {
            string tempDestinationFileName = destinationFileName;
            if (i > 0)
            {
                tempDestinationFileName = tempDestinationFileName + "_" + i;
            }

            string extensionOrEip = extension;
            // Switches the extension to .eip when packaging is on, the source is not already a
            // package, and the image is neither processed nor a movie.
            if (argImportToPackage != PackagingOption.Never && !PackageManager.IsEip(argSourceFilePath) && argImage is { IsProcessedFile: false, IsMovie: false })
            {
                extensionOrEip = ".eip";
            }

            tempDestinationFileName += extensionOrEip;
            string destinationFullPath;
            // The placeholder is replaced by the dated originals folder on the first pass; because
            // argDestinationPath is reassigned, later passes skip this branch.
            if (argDestinationPath == "internalcatalog:\\originals\\")
            {
                string originalsSubPath;
                lock (argSourceDirToSidecarPath)
                {
                    originalsSubPath = SideCarHelper.CreateSideCarDirectory(argDocument, argSourceFilePath, argSourceDirToSidecarPath, argImportTime);
                }

                argDestinationPath = CatalogFileLocationsProvider.GetImportDateDirectory(CatalogFolderPaths.OriginalsDirectory(argDocument.FolderPath), originalsSubPath);
            }

            destinationFullPath = Path.Combine(argDestinationPath, tempDestinationFileName);

            // An invalid path stops the search at once without trying suffixes, since the path is
            // judged after the suffix and extension are added; the event is logged only when a
            // logger was given.
            if (!PathHelper.IsPathValid(destinationFullPath))
            {
                if (argEventLogger != null)
                {
                    argEventLogger.LogEvent("The destination path for " + tempDestinationFileName + " is invalid", "The destination path and/or the chosen name are invalid, because there're too long or contain invalid characters", true);
                }
                return null;
            }

            // The backup copy uses the same file name inside the backup directory, so both
            // locations end up with identical names.
            string? backupFullPath = argBackupPath != null ? Path.Combine(argBackupPath, tempDestinationFileName) : null;
            // A candidate must be free in both sets, which keeps the destination and backup names
            // the same even if only one location holds a clash.
            if (argTakenNames.Contains(destinationFullPath) == false && (backupFullPath == null || (argTakenNamesOnBackup.Contains(backupFullPath) == false)))
            {
                // Reserving the name now makes later files in this run see it as taken, even
                // though nothing has been copied yet.
                argTakenNames.Add(destinationFullPath);
                if (backupFullPath != null)
                {
                    argTakenNamesOnBackup.Add(backupFullPath);
                }

                return tempDestinationFileName;
            }
        }

        // buh! to many renaming? something has to be wrong!
        return null;
    }
}
