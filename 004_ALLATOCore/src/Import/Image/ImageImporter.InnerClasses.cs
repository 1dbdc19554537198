using System;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Resources;
using ALLATO.Core.Import.Statistics;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Image
{
  /// <summary>
  /// The image importing thread that can import a number of images with an <see cref="BackgroundWorker"/> in a
  /// seperate thread. The import results can be queried with the <see cref="Results"/> property.
  /// </summary>
  class ImageImportingThread
  {
    /// <summary>
    /// shared thread number for naming threads with the same base name
    /// </summary>
    private static int s_threadNumber = 0;

    /// <summary>
    /// shared lock object for synchronization of the thread number
    /// </summary>
    private static readonly object s_threadNameLockObject = new object();

    /// <summary>
    /// name of the thread to be started
    /// </summary>
    const string c_threadName = "ImageImportingThread_";

    /// <summary>
    /// the thread that wraps the import
    /// </summary>
    readonly Thread m_thread;

    /// <summary>
    /// the image importer to use
    /// </summary>
    [NotNull]
    private readonly IImageImporter m_imageImporter;

    /// <summary>
    /// the list of source files to import
    /// </summary>
    [NotNull]
    private readonly IEnumerable<ImportPair> m_filesList;
        
    /// <summary>
    /// holds all statistics about the import process
    /// </summary>
    [NotNull]
    private readonly ImportStatisticsCounter m_counter = new ImportStatisticsCounter();
    
    /// <summary>
    /// an ImportImagesProgressToken object to give information about the progress to the UI
    /// </summary>
    [NotNull]
    private readonly ImportImagesProgressToken m_progressToken;

    /// <summary>
    /// A Background worker to check for pausing and cancelling the import. This property can be
    /// <c>null</c>
    /// </summary>
    [CanBeNull]
    private readonly BackgroundWorker m_worker;

    /// <summary>
    /// A message handler to react if the import needs to stops (no space on HD)
    /// </summary>
    [CanBeNull]
    private readonly IAbortErrorMessageHandler m_abortMessageHandler;

    /// <summary>
    /// Gets the results of the import process.
    /// </summary>
    internal ImportResults Results
    {
      // Each read builds a fresh result from the counter, so reading before Join can give partial
      // counts.
      get { return m_counter.GetResults(); }
    }

    /// <summary>Initializes a new instance of the <see cref="ImageImportingThread" /> class.</summary>
    /// <param name="argImageImporter">
    /// The image importer to import images.
    /// </param>
    /// <param name="argFilesList">
    /// The files to import.
    /// </param>
    /// <param name="argProgressToken">
    /// An object to give information to the UI about the progress
    /// </param>
    /// <param name="argWorker">
    /// A worker to cancel the import or <c>null</c>
    /// </param>
    /// <param name="argAbortMessageHandler">
    /// A message handler to imform the user if something went really wrong
    /// </param>
    public ImageImportingThread([NotNull] IImageImporter argImageImporter
      , [NotNull] IEnumerable<ImportPair> argFilesList
      , [NotNull] ImportImagesProgressToken argProgressToken
      , [CanBeNull] IAbortErrorMessageHandler argAbortMessageHandler
      , [CanBeNull] BackgroundWorker argWorker = null)
    {
      m_imageImporter = argImageImporter;
      m_filesList = argFilesList;
      m_progressToken = argProgressToken;
      m_worker = argWorker;
      m_abortMessageHandler = argAbortMessageHandler;
      // The thread is not started here; Start must be called. As a background thread it does not
      // keep the process alive at shutdown.
      m_thread = new Thread(SafeRun)
      {
        IsBackground = true,
        Priority = ThreadPriority.Normal
      };
    }

    /// <summary>
    /// Wrapper for the run method to catch an unhandled exception (just logging at the moment). Otherwise the exception
    /// would be thrown in a not-best place.
    /// </summary>
    private void SafeRun()
    {
      try
      {
        // Exceptions from Run are caught here so they end only this thread; the pairs not yet
        // processed are left unimported.
        Run();
      }
      catch(Exception ex)
      {
        Log.LogException( Log.TraceLevel.ERROR, Log.TraceTag.PENDING_IMPORT, ex, "Importer worker thread crashed.");
        // Don't care about this exception at the top of thread;
        // the thread will just finish anyway.
        Log.LogLineAndDebugFail(Log.TraceLevel.ERROR, Log.TraceTag.PENDING_IMPORT, ex.Message);
      }
    }

    /// <summary>
    /// Start this import thread.
    /// </summary>
    internal void Start()
    {
      m_thread.Start();
    }

    /// <summary>
    /// Wait for the import thread to end.
    /// </summary>
    internal void Join()
    {
      m_thread.Join();
    }

    /// <summary>Waits the specified time for the import thread to end.</summary>
    /// <param name="argTimeOut">
    /// The timespan to wait.
    /// </param>
    internal void Join(TimeSpan argTimeOut)
    {
      m_thread.Join(argTimeOut);
    }

    /// <summary>
    /// Performs the image import on a one-by-one basis.
    /// </summary>
    private void Run()
    {
      // Naming happens on the import thread itself, because the name can be set only once per
      // thread.
      Thread.CurrentThread.Name = GetUniqueThreadName();

      // Cancellation is checked only between pairs, so a pair that has started always finishes
      // both of its slots.
      foreach (var importPair in m_filesList)
      {
        // check if the import should be cancelled
        if(m_worker != null && m_worker.CancellationPending)
        {
          return;
        }

        var sourceFilePaths = importPair.SourceFilePaths;
        var destFileNames = importPair.DestFileNames;
        var destSubPaths = importPair.DestSubPaths;

        // Each pair holds at most two files; the loop stops at the first slot whose source path is
        // null.
        for(int i = 0; i < 2; i++)
        {
          if(sourceFilePaths.Count() < i || sourceFilePaths[i] == null)
          {
            break;
          }

          // A slot with no destination name is skipped without touching the progress totals.
          if(destFileNames[i] != null)
          {
            ImportImageResult result = m_imageImporter.ImportImage(sourceFilePaths[i],
                                          destFileNames[i], destSubPaths[i]);

            // This runs before counting so that a full disk requests cancellation; the loop then
            // stops at the next pair check.
            CheckAvaliableSpace(result);

            // Update count of imported images and deleted images
            bool importedSuccessfully = m_counter.CheckImportRaisedFlags(result);
            // Progress stays consistent both ways: a success adds a finished step and a failure
            // removes one from the total.
            if(importedSuccessfully)
            {
              // Update progress
              m_progressToken.IncrementFinishedSteps(1);
            }
            else
            {
              // In case a file was not imported, we need
              // to adjust the progress info
              m_progressToken.DecrementTotalSteps(1);
            }
          }
        } // end: foreach destFileName

        // The pair is disposed only after both of its slots are handled; an early return on cancel
        // skips this.
        importPair.Dispose();
      } // end: foreach pair
    } // end: Method Run

    /// <summary>
    /// This only reacts to the two out-of-space results and leaves every other result alone.
    /// </summary>
    private void CheckAvaliableSpace(ImportImageResult argImportResult)
    {
      if((argImportResult & ImportImageResult.OutOfSpace) != ImportImageResult.OutOfSpace &&
          (argImportResult & ImportImageResult.OutOfSpaceBackup) != ImportImageResult.OutOfSpaceBackup)
      {
        return;
      }
      // The handler is copied to a local once so the null check and the call use the same
      // reference.
      var abortHandler = m_abortMessageHandler;
      if(abortHandler != null)
      {
        string abortMessage = (argImportResult & ImportImageResult.OutOfSpace) ==
                              ImportImageResult.OutOfSpace ?
          I18N.IMPORT_ABORT_HD_FULL_DESTINATION_DETAIL :
          I18N.IMPORT_ABORT_HD_FULL_BACKUP_DETAIL;
        abortHandler.ShowAbortMessage(
          I18N.IMPORT_ABORT_TITLE ?? String.Empty,
          abortMessage ?? String.Empty
        );
      }
      // CancelAsync throws when cancellation is unsupported, and it is not re-requested when
      // already pending.
      if(m_worker != null &&
          !m_worker.CancellationPending &&
          m_worker.WorkerSupportsCancellation)
      {
        m_worker.CancelAsync();
      }
    }

    /// <summary>
    /// Gets a unique name for the thread.
    /// </summary>
    /// <returns>The name of a new thread.</returns>
    private static string GetUniqueThreadName()
    {
      // The lock keeps the counter increment and the read together, so two threads never get the
      // same suffix; for example the first name is "ImageImportingThread_1".
      lock(s_threadNameLockObject)
      {
        ++s_threadNumber;
        return c_threadName + s_threadNumber;
      }
    }
  }
}
