using ALLATO.Core.Import.Steps;
using ALLATO.Core.Resources;
using ALLATO.ModelEntities.FeatureSpecific;
using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Core.Import.Hashing;
using static ALLATO.Framework.Log;

namespace ALLATO.Core.Import.DuplicatesChecking;

using I18N = ALLATO.Core.Resources.I18N;

/// <summary>
/// Runs a three-stage duplicate check on import candidates: file length, then a quick hash, then a
/// full hash. Each stage only sees the images that matched in the stage before, so the costly full
/// hash runs on as few files as possible.
/// </summary>
public class DuplicatesCheckManager : IDuplicatesCheckManager, IDuplicatesCheckFunctionality, IDuplicatesCheckerDBModel
{
  private readonly Action<TraceLevel, TraceTag, string> m_log;
  private readonly FileLengthDuplicateCheckStep m_fileLengthDuplicateCheckStep;
  private readonly QuickHashDuplicateCheckStep m_quickHashDuplicateCheckStep;
  private readonly FullHashDuplicateCheckStep m_fullHashDuplicateCheckStep;
  
  /// <summary>
  /// Creates a new instance of the <see cref="DuplicatesCheckManager"/> class.
  /// </summary>
  /// <param name="argCheckAndFetchDuplicateImagesFromDB"> File length duplicate check with a database.</param>
  /// <inheritdoc cref="DuplicatesCheckManager(System.Collections.Generic.List{IImage})"/>
  public DuplicatesCheckManager([NotNull] Func<long, List<IImage>> argCheckAndFetchDuplicateImagesFromDB)
    : this(
      new List<IImage>(), 
      filePath => HashGeneratorStream.GetCandidateFileLengthFromStream(filePath),
      (generateFullHash, filePath) => HashGeneratorStream.GenerateSHAFromStream(generateFullHash, filePath),
      (a, b, c) => Framework.Log.LogLine(a, b, c), 
      argCheckAndFetchDuplicateImagesFromDB)
  {
  }

  /// <summary>
  /// Creates a new instance of the <see cref="DuplicatesCheckManager"/> class.
  /// </summary>
  /// <param name="argSelectedCollection"> Selected collection to check against.</param>
  /// <remarks>Default return is an empty list so no duplicate found.</remarks>
  public DuplicatesCheckManager(List<IImage> argSelectedCollection)
    : this(
      argSelectedCollection, 
      filePath => HashGeneratorStream.GetCandidateFileLengthFromStream(filePath),
      (generateFullHash, filePath) => HashGeneratorStream.GenerateSHAFromStream(generateFullHash, filePath),
      (a, b, c) => Framework.Log.LogLine(a, b, c), 
      argListToCheck => new List<IImage>())
  { }

  /// <summary>
  /// Creates a new instance of the <see cref="DuplicatesCheckManager"/> class.
  /// </summary>
  /// <param name="argSelectedCollection"> Selected collection to check against.</param>
  /// <param name="argLog">Logging function.</param>
  /// <remarks>Default return is an empty list so no duplicate found.</remarks>
  public DuplicatesCheckManager(List<IImage> argSelectedCollection, Action<TraceLevel, TraceTag, string> argLog)
    : this(
      argSelectedCollection, 
      filePath => HashGeneratorStream.GetCandidateFileLengthFromStream(filePath),
      (generateFullHash, filePath) => HashGeneratorStream.GenerateSHAFromStream(generateFullHash, filePath),
      argLog, 
      (argListToCheck) => new List<IImage>()) {}

  /// <summary>
  /// Creates a new instance of the <see cref="DuplicatesCheckManager"/> class.
  /// </summary>
  /// <param name="argSelectedCollection"> Selected collection to check against.</param>
  /// <param name="argGetFileLength">Function used to fetch File Length.</param>
  /// <param name="argGenerateHashFromStream">Function used to generate a likely unique hash based on data in a stream.</param>
  /// <param name="argLog">Logging function.</param>
  /// <param name="argCheckAndFetchDuplicateFromDB">Check if duplication exists.</param>
  public DuplicatesCheckManager(
    List<IImage> argSelectedCollection, 
    Func<string, long> argGetFileLength, 
    Func<bool, string, string> argGenerateHashFromStream, 
    Action<TraceLevel, TraceTag, string> argLog,
    Func<long, List<IImage>> argCheckAndFetchDuplicateFromDB)
  {
    // May be null. CheckIfNoDuplicateExists then skips every stage and returns all candidates.
    ImagesFromLoadedCollection = argSelectedCollection;
    m_log = argLog;
    m_fileLengthDuplicateCheckStep = new FileLengthDuplicateCheckStep(argGetFileLength, argCheckAndFetchDuplicateFromDB);
    // Both hash steps are handed this instance. The file-length step gets the database lookup
    // instead.
    m_quickHashDuplicateCheckStep = new QuickHashDuplicateCheckStep(argGenerateHashFromStream, this);
    m_fullHashDuplicateCheckStep = new FullHashDuplicateCheckStep(argGenerateHashFromStream, this);
    m_duplicateCheckLog = new DuplicateCheckLogHelper();
  }

  /// <summary>Gets a value indicating whether indicates the item is database ID.</summary>
  public long DataBaseID { get; set; }
  
  /// <summary>
  /// Gets or sets holds the calculated SHA hash value.
  /// </summary>
  public string FullHash { get; set; }
  
  /// <summary>
  /// Gets or sets holds the calculated SHA hash value based on partial data in a stream.
  /// </summary>
  public string QuickHash { get; set; }
  
  /// <summary>
  /// Gets or sets holds the date and time the hash was calculated.
  /// </summary>
  public DateTime? HashDate { get; set; }
  
  /// <summary>
  /// Gets or sets a value indicating true if the hash and date have been correctly set, false otherwise.
  /// </summary>
  public bool Success { get; set; }
  
  /// <summary>
  /// Gets or sets a call back method used to update the duplicate counter in the user interface to avoid direct reference
  /// to UI classes.
  /// </summary>
  public Action<int> UpdateDuplicateCounter { get; set; }
  
  /// <summary>
  /// Gets or sets a callback method used to reset the duplication counter in the user interface to avoid direct reference
  /// to UI classes.
  /// </summary>
  public Action ResetLabel { get; set; }
  
  /// <summary>
  /// Gets or sets a callback method used to clear the temporary duplicates list in shared data to avoid direct reference
  /// to UI classes.
  /// </summary>
  public Action ClearTempDuplicatesList { get; set; }
  
  /// <summary>
  /// Gets or sets the number of duplicate located based on the last checked folder. This value is not reset when a
  /// duplicate check is rerun on the same folder
  /// </summary>
  public int DuplicatesNumber { get; set; }
  
  /// <summary>
  /// Gets or sets a value indicating whether information gathering is done indicator. becomes true when validateImages checks are done
  /// and false when new validation starts.
  /// </summary>
  public bool DuplicateCheckCompleted { get; set; }
  
  /// <summary>
  /// Stores the images in the collection from which images were imported if duplicates are checked against the
  /// main collection
  /// </summary>
  public List<IImage> ImagesFromLoadedCollection { get; set; }
  
  /// <summary>
  /// Collects the counters of the performed duplicate checks for logging.
  /// </summary>
  private DuplicateCheckLogHelper m_duplicateCheckLog { get; } 
  
  /// <summary>Calls the event subscription to log the result.</summary>
  public void LogDuplicatesCheckResults() => m_duplicateCheckLog.LogTheCompletedStep();

  /// <summary>
  /// Event handler subscribing to the event raised when all maintenance (also duplicate checking) is run.
  /// </summary>
  /// <param name="argDiscoveredDuplicates"> The discovered duplicates. </param>
  /// <param name="argLogEvent"> The event to subscribe to. </param>
  public void DuplicatesCheckEventLogExecute(
    [NotNull] List<string> argDiscoveredDuplicates, 
    [NotNull] Func<string, string, bool, bool> argLogEvent) => 
    m_duplicateCheckLog.DuplicateCheckLogEvent(argDiscoveredDuplicates, argLogEvent);

  /// <summary>
  /// Runs a check on the candidate file against the hash of images in the selected collection. The hash check is a
  /// fast process for checking if the file is a duplicate. For each matching file the quick hash is compared to make
  ///  the check a bit more finegrained, followed by a full hash check.
  /// </summary>
  /// <param name="argCandidatefiles">List of files to check for duplicates.</param>
  /// <param name="argCancellationToken">The cancellation token.</param>
  public List<string> CheckIfNoDuplicateExists([NotNull] List<string> argCandidatefiles, [NotNull] CancellationToken argCancellationToken)
  {
    // With no collection every candidate counts as new. The log counters stay untouched.
    if (ImagesFromLoadedCollection == null) // no set collection - in new library, the first load
    {
      return argCandidatefiles;
    }

    // Holds the files to import. Confirmed duplicates are the only candidates never added here.
    var result = new List<string>();
    var warnings = new List<string>();

    foreach (string candidateFile in argCandidatefiles)
    {
      // Counted before the cancellation check, so the file being processed when cancellation hits
      // is still in the total.
      m_duplicateCheckLog.TotalNumberOfFiles++;
      // An empty list is passed with generateFromDatabase set. ImagesFromLoadedCollection is not
      // given to this step.
      DuplicateCheckResult fileLengthDuplicateCheckResult = m_fileLengthDuplicateCheckStep.DuplicateCheckCompareFileLength(new List<IImage>(), candidateFile, argPerformDBCkeck: true);

      // On cancellation the loop stops, and neither this file nor the rest reach the result.
      // Warnings gathered so far are still logged below.
      if (argCancellationToken.IsCancellationRequested)
      {
        break;
      }

      // A stage that fails makes the file count as not a duplicate, so it is still imported. The
      // same rule applies at every stage.
      if (!fileLengthDuplicateCheckResult.Success)
      {
        warnings.AddRange(fileLengthDuplicateCheckResult.WarningMessages);
        result.Add(candidateFile); // if a hash cannot be generated, the duplicate check cannot run so just move on as if there is no duplicate
        m_duplicateCheckLog.FailedChecks++;
        continue;
      }

      m_duplicateCheckLog.PerformedFileSizeComparisons++;
      // No size match means no duplicate is possible. This is the cheap exit for most files.
      if (!fileLengthDuplicateCheckResult.AnyDuplicates())
      {
        result.Add(candidateFile);
        continue;
      }

      // Only the images whose size matched are hashed against the candidate.
      DuplicateCheckResult quickHashDuplicateCheckResult = m_quickHashDuplicateCheckStep.QuickHashDuplicateCheck(candidateFile, fileLengthDuplicateCheckResult.PotentialDuplicate, argCancellationToken);
      if (argCancellationToken.IsCancellationRequested)
      {
        break;
      }

      if (!quickHashDuplicateCheckResult.Success)
      {
        result.Add(candidateFile); // if a hash cannot be generated, the duplicate check cannot run so just move on as if there is no duplicate
        warnings.AddRange(quickHashDuplicateCheckResult.WarningMessages);
        m_duplicateCheckLog.FailedChecks++;
        continue;
      }

      // Counted only when the quick hash stage succeeded.
      m_duplicateCheckLog.PerformedFileQuickHashComparison++;
      if (!quickHashDuplicateCheckResult.PotentialDuplicate.Any())
      {
        result.Add(candidateFile);        
        continue;
      }

      // Full hash check (most accurate, but most time consuming)
      DuplicateCheckResult fullHashDuplicateCheckResult = m_fullHashDuplicateCheckStep.FullHashDuplicateCheck(candidateFile, quickHashDuplicateCheckResult.PotentialDuplicate, argCancellationToken);
      if (fullHashDuplicateCheckResult.Success)
      {
        if (fullHashDuplicateCheckResult.AnyDuplicates())
        {

          // The duplicate stays out of the result. DuplicatesNumber is never reset in this class,
          // so it keeps counting across calls, and the callback gets the incremented value.
          UpdateDuplicateCounter?.Invoke(++DuplicatesNumber);
        }
        else
        {
          result.Add(candidateFile);
          m_duplicateCheckLog.PerformedFileFullHashComparison++;
        }
      }
      else
      {
        result.Add(candidateFile); // if a hash cannot be generated, the duplicate check cannot run so just move on as if there is no duplicate
        warnings.AddRange(fullHashDuplicateCheckResult.WarningMessages);
        m_duplicateCheckLog.FailedChecks++;
      }
    }

    // Warnings are written once at the end, not per file.
    if (warnings.Any())
    {
      LogWarningMessages(warnings);
    }

    return result;
  }

  /// <summary>
  /// Writes the collected warning messages to the log.
  /// </summary>
  /// <param name="argMessages">The warning messages.</param>
  private void LogWarningMessages(List<string> argMessages)
  {
    // Each message is logged separately at Info level under the Import tag.
    for (int i = 0; i < argMessages.Count; i++)
    {
      m_log(TraceLevel.Info, TraceTag.Import, argMessages[i]);
    }
  }

  /// <summary>
  /// The counters add up across calls to CheckIfNoDuplicateExists until LogTheCompletedStep zeroes
  /// them.
  /// </summary>
  private sealed class DuplicateCheckLogHelper
  {
    /// <summary>Gets or sets the total number of files.</summary>
    public int TotalNumberOfFiles { get; set; }
  
    /// <summary>Gets or sets the performed file size comparisons.</summary>
    public int PerformedFileSizeComparisons { get; set; }
  
    /// <summary>Gets or sets the performed file quickHash comparison.</summary>
    public int PerformedFileQuickHashComparison { get; set; }
  
    /// <summary>Gets or sets the performed file full hash comparison.</summary>
    public int PerformedFileFullHashComparison { get; set; }
  
    /// <summary>Gets or sets the failed checks.</summary>
    public int FailedChecks { get; set; }
    
    /// <summary>
    /// Calls the event subscription to log the result
    /// </summary>
    public void LogTheCompletedStep()
    {
      // Logging and the reset run on a thread-pool task. The caller returns before the counters
      // are read or zeroed.
      Task.Run(() =>
      {
        LogLine(TraceLevel.Info, TraceTag.Import,
          $"Importer: Duplicate check. Total number of images: {TotalNumberOfFiles}. File sizes comparisons: {PerformedFileSizeComparisons}, Quick hash comparisons: {PerformedFileQuickHashComparison}, Full hash comparisons: {PerformedFileFullHashComparison}");

        if (FailedChecks > 0)
        {
          LogLine(TraceLevel.Info, TraceTag.Import, $"Failed duplicate checks: {FailedChecks}");
        }

        // Zeroed after logging so the next check starts from zero.
        ResetDuplicateCheckValues();
      });
    }

    public void DuplicateCheckLogEvent(
      [NotNull] List<string> argDiscoveredDuplicates, 
      [NotNull] Func<string, string, bool, bool> argLogEvent)
    {
      // Runs on a thread-pool task. An empty list raises no event.
      Task.Run(() =>
      {
        if (argDiscoveredDuplicates.Any())
        {
          string duplicatesMessageDetails = I18N.DUPLICATES_FOUND_EVENTLOG_DESCRIPTION;
          // Appends each path on its own line after the description. For two paths: description,
          // newline, path1, newline, path2.
          argDiscoveredDuplicates.ForEach(
            i => duplicatesMessageDetails = $"{duplicatesMessageDetails}{Environment.NewLine}{i}");
          argLogEvent.Invoke(I18N.DUPLICATES_FOUND_EVENTLOG_HEADER, duplicatesMessageDetails, true);
        }
      });
    }
    
    /// <summary>
    /// Invoked at the end of a duplicate check and resets the counters.
    /// </summary>
    private void ResetDuplicateCheckValues()
    {
      TotalNumberOfFiles = 0;
      PerformedFileSizeComparisons = 0;
      PerformedFileQuickHashComparison = 0;
      PerformedFileFullHashComparison = 0;
      FailedChecks = 0;
    }
  }
}
