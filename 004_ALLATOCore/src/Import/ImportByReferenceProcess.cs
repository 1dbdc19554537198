namespace ALLATO.Core.Import;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ALLATO.Core.Import.Image;
using ALLATO.Core.Import.Statistics;
using ALLATO.Core.ModelEntities;

internal class ImportByReferenceProcess
{
    private const int c_progressBeginning = 0;

    /// <summary>
    /// Copy images from location to destination
    /// </summary>
    /// <param name="argFiles">files to import</param>
    /// <param name="argBackupRootPath">Backup root path where to copy the images</param>
    /// <param name="argAlreadyCheckedIfImagesReferencedByCatalog">is files location already checked for image assignment were done to catalog</param>
    /// <param name="argImportToCatalog">variable to determine to use predefined naming token nextfid when renaming Images</param>
    /// <param name="argDocument">The document to import to</param>
    /// <param name="argWorker">The background worker</param>
    /// <param name="argImportTime">the time of the import</param>
    /// <param name="argImportArgS">Where to import</param>
    /// <param name="argProgressTokenImporting">Keeps track of the progress</param>
    /// <param name="argResults">Tthe results of the import</param>
    internal void ImportByReference(
        IEnumerable<string> argFiles,
        string argBackupRootPath,
        bool argAlreadyCheckedIfImagesReferencedByCatalog,
        bool argImportToCatalog,
        IBriviVelDocument argDocument,
        BackgroundWorker argWorker,
        DateTime argImportTime,
        ImportArgs argImportArgS,
        ImportImagesProgressToken argProgressTokenImporting,
        ref ImportResults argResults)
    {
        // One importer thread per logical processor; files are only referenced, so no naming
        // thread is needed.
        int threadsNumber = Environment.ProcessorCount;
        ImageImportingThread[] threadArray = new ImageImportingThread[threadsNumber];

        List<ImportPair>[] sortedPairs = ImportByReferenceProcess.CreatePairFiles(ImportProcess.PairFiles(argFiles, argWorker, argDocument, argImportTime), threadsNumber);
        argProgressTokenImporting.IsDefined = true;
        argProgressTokenImporting.SetProgressInformation(c_progressBeginning, argFiles.Count());

        // create and start threads on as many processors found
        if (!argWorker.CancellationPending)
        {
            // One map shared by all importers of this run.
            Dictionary<string, string> sourceDirToSideCarDirDictionary = new Dictionary<string, string>();
            for (int i = 0; i < threadsNumber; i++)
            {
                ImageImporter importer = new ImageImporter(
                    argDocument,
                    argImportArgS.FileSystem,
                    argImportArgS.FunctionsProvider,
                    argEraseStep: null,
                    argImportArgS.Settings,
                    argImportToCatalog,
                    argBackupRootPath,
                    argAlreadyCheckedIfImagesReferencedByCatalog,
                    argImportTime,
                    sourceDirToSideCarDirDictionary,
                    argImportArgS.AutoAdjustSettings,
                    argImportArgS.MetadataProvider,
                    argImportArgS.RecentImportCollection?.Value,
                    argImportArgS.EventLogger);

                threadArray[i] = new ImageImportingThread(importer, sortedPairs[i], argProgressTokenImporting, argImportArgS.AbortMessageHandler, argWorker);
                threadArray[i].Start();
            }

            for (int i = 0; i < threadsNumber; i++)
            {
                threadArray[i].Join();
            }

            // Duplicate counts are not summed here, unlike the copy import.
            for (int i = 0; i < threadsNumber; i++)
            {
                argResults.BackupsFailed += threadArray[i].Results.BackupsFailed;
                argResults.CopiesFailed += threadArray[i].Results.CopiesFailed;
                argResults.DeletesFailed += threadArray[i].Results.DeletesFailed;
                argResults.ImagesCopied += threadArray[i].Results.ImagesCopied;
            }
        }
        else
        {
            argResults.BackupsFailed = 0;
            argResults.CopiesFailed = 0;
            argResults.DeletesFailed = 0;
            argResults.ImagesCopied = 0;
        }
    }

    /// <summary>
    /// Takes a file list and pairs them up, then distrubutes them onto available threads along with destination and backup paths
    /// </summary>
    /// <param name="argPairList">A list of file paths</param>
    /// <param name="argThreadCount">thread count</param>
    /// <returns>The list of list</returns>
    /// <exception cref="DirectoryNotFoundException"> </exception>
    internal static List<ImportPair>[] CreatePairFiles(IEnumerable<ImportPair> argPairList, int argThreadCount)
    {
        List<ImportPair>[] threadArray = new List<ImportPair>[argThreadCount];
        for (int threadArrayIndex = 0; threadArrayIndex < threadArray.Length; threadArrayIndex++)
        {
            threadArray[threadArrayIndex] = new List<ImportPair>();
        }

        int i = 0;

        foreach (ImportPair importPair in argPairList)
        {
            string?[] filePaths = importPair.SourceFilePaths;
            string?[] destNames = new string[2];

            // foreach source file set the destination Filenames i.e. the same as its names
            for (int filePathIndex = 0; filePathIndex < 2; filePathIndex++)
            {
                if (filePaths[filePathIndex] == null)
                {
                    break;
                }

                // Reference imports keep the source file name unchanged.
                destNames[filePathIndex] = Path.GetFileName(filePaths[filePathIndex]);
            }

            importPair.DestFileNames = destNames;

            // there are no tokens to determine sub folder in simple import process so array should be null objects
            importPair.DestSubPaths = new string[2];
            importPair.IsRawPlusJpeg = filePaths[1] != null && destNames[1] != null;

            threadArray[i].Add(importPair);
            i++;
            i %= threadArray.Length;
        }

        return threadArray;
    }
}
