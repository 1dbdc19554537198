/*
 * Runs a background duplicate check over one collection at a time. Setting Collection stops any
 * running task and resets the label. It then starts a new check when IgnoreDuplicates is set, or
 * otherwise cancels and removes the duplication filter. Start puts the search on the duplication
 * filter and launches a long-running task. The task waits out move or copy work, then repeatedly
 * takes up to five images whose duplicate state is unknown, checks each path through the manager
 * and writes the status back, raising Update and selection events. The loop ends on cancellation,
 * on an exception, or after three idle polls once pending files are all added; the idle case also
 * reports the counter and logs results.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.Import.DuplicatesChecking.Extensions;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ALLATO.Core.Import.DuplicatesChecking
{
  public class DuplicatesCheckerAsync : IDuplicatesChecking
  {
    #region Public events
    public event Action<bool> OnDuplicateCheckRunning;
    public event Action Update;
    public event Action<IVariant[]> OnSelectionForDuplicateChanged;
    #endregion

    #region Private fields
    private ISimpleCollection m_collection;
    private readonly IImportSettings m_settings;
    private readonly IBriviVelDocument m_document;
    /// <summary>
    /// Source of the most recently started task; Stop cancels through it.
    /// </summary>
    private CancellationTokenSource m_cancelDuplicateCheckTask;
    // Token source of the check task that runs on the current thread.
    [ThreadStatic]
    private static CancellationTokenSource t_taskCancelSource;
    /// <summary>
    /// Null until the first Start, which lets Stop return at once.
    /// </summary>
    private Task m_duplicatesCheckLongRunningTask;
    #endregion

    #region Public properties
    public IDuplicatesCheckManager DuplicatesCheckManager { get; }

    /// <summary>
    /// The collection's search, which the duplicate filter is set on (every collection the host hands in searches).
    /// </summary>
    private ISearchProvider SearchProvider => m_collection as ISearchProvider;

    /// <summary>
    /// Dynamic collection on which the duplicates check will be performed. Only one collection can be checked at the same time.
    /// </summary>
    public ISimpleCollection Collection
    {
      get { return m_collection; }
      set
      {
        // Assigning the same collection again neither restarts nor cancels the check.
        if(m_collection == value)
        {
          return;
        }

        // Stop runs before the field changes; it cancels the old task and waits briefly for it to
        // end.
        Stop();
        m_collection = value;
        DuplicatesCheckManager.ResetLabel?.Invoke();
        if(m_settings.IgnoreDuplicates)
        {
          Start();
        }
        else
        {
          Cancel();
        }
      }
    }
    #endregion

    #region Constructors
    public DuplicatesCheckerAsync(IDuplicatesCheckManager argManager,
      IImportSettings argImportSettings, IBriviVelDocument argDocument)
    {
      DuplicatesCheckManager = argManager;
      m_settings = argImportSettings;
      m_document = argDocument;
    }
    #endregion
    public bool FilterUnknownNotDisplayedImages { get; set; }
    public bool AddingPendingFilesComplete { get; set; }

    #region Public methods
    public void Start()
    {
      //if already running
      if(m_duplicatesCheckLongRunningTask.IsRunning())
      {
        Stop();
      }

      // Each run gets its own source, captured here and stored in the thread-static field inside
      // the task body, so the helpers read this run's token even after a later Start replaces
      // m_cancelDuplicateCheckTask.
      var cancelSource = new CancellationTokenSource();
      m_cancelDuplicateCheckTask = cancelSource;

      //enable duplicate filter
      SearchProvider?.SearchCriteria?.SetRemoveAllFiltersExceptDuplicateFilter(true);
      // The filter is added only when absent, so repeated Starts keep a single duplication filter.
      SearchProvider?.SearchCriteria?.AddFilterIfDoesNotExist(FilterFactory.CreateEnabledFilter(FilterCategoryType.Duplication));

      m_duplicatesCheckLongRunningTask = new Task(() =>
      {
        t_taskCancelSource = cancelSource;
        DuplicatesCheckTaskFunction();
      }, cancelSource.Token, TaskCreationOptions.LongRunning);

      m_duplicatesCheckLongRunningTask.Start();
    }
    public void Stop()
    {
      if(m_duplicatesCheckLongRunningTask == null)
      {
        return;
      }

      // Each round waits 300 ms; the counter passes 3 on the fourth round, so Stop gives up after
      // about 1.2 s, logs, and returns while the task may still be running.
      const int cTimeoutCounterMax = 3;
      int timeoutCounter = 0;

      m_cancelDuplicateCheckTask.Cancel();
      while(m_duplicatesCheckLongRunningTask.IsRunning())
      {
        m_duplicatesCheckLongRunningTask.Wait(300);
        timeoutCounter++;

        if(timeoutCounter > cTimeoutCounterMax)
        {
          Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.PENDING_IMPORT, "Warning for: " + nameof(DuplicatesCheckerAsync) + "." + nameof(Stop) + " takes too long...");
          return;
        }
      }
    }
    public void Restart()
    {
      Start();
    }
    /// <summary>
    /// Stops the task, raises Update, then removes the duplication filter and filters again, so the
    /// search no longer limits itself to that filter.
    /// </summary>
    public void Cancel()
    {
      //if running cancel
      Stop();
      Update?.Invoke();
      //disable duplicate filter
      SearchProvider?.SearchCriteria?.RemoveFilter(FilterFactory.CreateEnabledFilter(FilterCategoryType.Duplication));
      SearchProvider?.SearchCriteria?.SetRemoveAllFiltersExceptDuplicateFilter(false);
      SearchProvider?.Filter();
    }
    #endregion

    #region Private functions

    /// <summary>
    /// Each wait lasts 150 ms or ends early on cancellation, but the loop exits only once the
    /// document flag clears.
    /// </summary>
    private void WaitUntilMoveOrCopyProcessIsFinished()
    {
      while(m_document.ImagesMoveOrCopyInProgress)
      {
        t_taskCancelSource.Token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(150));
      }
    }

    private void DuplicatesCheckTaskFunction()
    {
      // The matching false is raised after the main loop exits.
      OnDuplicateCheckRunning?.Invoke(true);

      WaitUntilMoveOrCopyProcessIsFinished();

      int waitOutCounter = 0;
      OnUpdate();
      SearchProvider?.Filter();

      // First search if any of the selected variants is a duplicate.
      if(Collection != null)
      {
        // Selected variants already marked as duplicates are reported once, before any new checks.
        var selectedDuplicates = Collection.SelectedVariants.Where(ImageDuplicatesChecking.IsDuplicate).ToArray();
        if(selectedDuplicates.Any())
        {
          OnSelectionForDuplicateChanged?.Invoke(selectedDuplicates);
        }
      }

      while(!t_taskCancelSource.IsCancellationRequested)
      {
        try
        {
          if(Collection != null)
          {
            // Search unknown duplicate states of filtered images. Max requirement is 5 per cycle in test case. 
            var argNotChecked = new List<IImage>();
            // Reading the images under a lock on the collection pairs with the locked status
            // writes in CheckForDuplicatesInLoadedCollections.
            lock(Collection)
            {
              // At most five per cycle, e.g. twelve unknown images are handled in cycles of 5, 5
              // and 2.
              argNotChecked = Collection.Images.Where(ImageDuplicatesChecking.IsDuplicationUnknown).Take(5)
            .ToList();
            }

            if(argNotChecked.Any())
            {
              // Any new work resets the idle count, so completion needs three idle polls in a row.
              waitOutCounter = 0;
              //Perform the duplicate check.
              CheckForDuplicatesInLoadedCollections(argNotChecked);
            }
            else
            {
              OnUpdate();

              t_taskCancelSource.Token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(350));
              // Idle polls count only after adding pending files is complete; until then the task
              // keeps polling every 350 ms.
              if(AddingPendingFilesComplete)
              {
                waitOutCounter++;
                if(waitOutCounter > 2)
                {
                  // Cancelling its own source ends the while loop after this iteration.
                  t_taskCancelSource?.Cancel();

                  // Reports how many images are currently marked as duplicates, or 0 when the
                  // collection or its images are null.
                  DuplicatesCheckManager.UpdateDuplicateCounter?.Invoke(Collection?.Images?.Where(ImageDuplicatesChecking.IsDuplicate).Count() ?? 0);
                  // Log complete duplicate checking results
                  DuplicatesCheckManager.LogDuplicatesCheckResults();
                  DuplicatesCheckManager.DuplicateCheckCompleted = true;
                  PerformanceLogger.DefaultInstance.AddEvent(PerformanceLogger.EventTypes.DuplicateCheckComplete);
                }
              }
            }
          }
          else
          {
            // Without a collection the task polls every 500 ms, because Collection is read again
            // on each pass.
            t_taskCancelSource.Token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(500));
          }
        }
        catch(Exception ex)
        {
          // Any exception ends the task through its own source, after logging.
          t_taskCancelSource?.Cancel();
          Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.PENDING_IMPORT, "Importer: Duplicate check task problem! Exception: " + ex.Message);

          // Log overall duplicate checking results
          DuplicatesCheckManager.LogDuplicatesCheckResults();
        }
      }
      // main cancelation token is called;      
      OnDuplicateCheckRunning?.Invoke(false);
    }

    /// <summary>
    /// Checks each image by its path: an empty manager result marks the first collection image with
    /// that path IdentifiedAsDuplicate, and a non-empty one marks it IdentifiedAsNotDuplicate.
    /// </summary>
    private void CheckForDuplicatesInLoadedCollections([NotNull] List<IImage> argNotChecked)
    {
      foreach(var image in argNotChecked)
      {
        // Checked before every image, so a cancel takes effect between single checks.
        if(t_taskCancelSource.IsCancellationRequested)
        {
          return;
        }
        var results = DuplicatesCheckManager.CheckIfNoDuplicateExists(new List<string>() { image.AbsoluteFileSystemPath },
          t_taskCancelSource.Token);
        var noDuplicateExist = !results.Any();
        try
        {
          // A collection that was removed or emptied in the meantime ends the batch, and the
          // remaining images are left unchecked.
          if(Collection == null || Collection.Images.IsNullOrEmpty())
          {
            return;
          }

          if(noDuplicateExist)
          {
            lock(Collection)
            {
              Collection.Images.FirstOrDefault(i => i.AbsoluteFileSystemPath == image.AbsoluteFileSystemPath).IsDuplicate = EDuplicatesCheckerImageStatus.IdentifiedAsDuplicate;
            }
            // Selected variants of the marked image are reported so listeners can react to the
            // changed selection.
            var selectedVariants = Collection.SelectedVariants.Where(v => v.Image.AbsoluteFileSystemPath == image.AbsoluteFileSystemPath).ToArray();
            if(selectedVariants.Any())
            {
              OnSelectionForDuplicateChanged?.Invoke(selectedVariants);
            }
            OnUpdate();
          }
          else
          {
            if(t_taskCancelSource.IsCancellationRequested)
            {
              return;
            }
            lock(Collection)
            {
              Collection.Images.FirstOrDefault(i => i.AbsoluteFileSystemPath == image.AbsoluteFileSystemPath).IsDuplicate = EDuplicatesCheckerImageStatus.IdentifiedAsNotDuplicate;
            }
            // Not-duplicate results raise Update only when FilterUnknownNotDisplayedImages is set.
            if(FilterUnknownNotDisplayedImages)
            {
              OnUpdate();
            }
          }
        }
        catch(Exception ex)
        {
          // A failure on one image is logged and the loop moves on to the next.
          Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.PENDING_IMPORT, "Importer: Duplicate file check problem!. Exception: " + ex.Message);
        }
      }
    }

    private void OnUpdate()
    {
      Update?.Invoke();
    }

    #endregion
  }
}
