/*
 * Filters candidate import paths by passing each path on its own to the duplicates-check manager.
 * A non-empty result has its strings added to the returned list. An empty result counts the path
 * in FoundDuplicates and advances the progress token. A cancellation request from the worker
 * resets the counter and returns what was gathered so far. After a full pass with at least one
 * duplicate, the manager logs its results, and an event logger, if given, receives the dropped
 * paths.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.DuplicatesChecking
{
  class DuplicatesCheckImportFileFilter : IImportFileFilter
  {
    [NotNull]
    private readonly IDuplicatesCheckManager m_duplicatesCheck;

    public DuplicatesCheckImportFileFilter([NotNull] IDuplicatesCheckManager argDuplicatesCheck)
    {
      m_duplicatesCheck = argDuplicatesCheck;
    }

    public int FoundDuplicates { get; private set; }

    public string[] FilterCandidateFiles(IEnumerable<string> argCandidateFiles, BackgroundWorker argWorker, ImportImagesProgressToken argProgressToken, IEventLogger argEventLogger)
    {
      argProgressToken.IsDefined = true;
      // The candidate sequence is enumerated here, again in the loop and again in the final Where,
      // so a lazy sequence is evaluated up to three times.
      argProgressToken.SetProgressInformation(0, argCandidateFiles.Count());
      var nonDuplicatesList = new List<string>();
      // New cancelation token for filtering the duplicates only.
      var cancellationToken = new CancellationTokenSource();

      foreach(var fileCandidate in argCandidateFiles)
      {
        if(!argWorker.CancellationPending)
        {
          var criteria = new List<string>() { fileCandidate };
          var results = m_duplicatesCheck.CheckIfNoDuplicateExists(criteria, cancellationToken.Token);
          if(results.Any())
          {
            nonDuplicatesList.AddRange(results);
          }
          else
          {
            // Progress advances only for paths judged duplicates, not for kept ones.
            argProgressToken.IncrementFinishedSteps(1);
            FoundDuplicates++;
          }
        }
        else
        {
          // On cancellation the count is zeroed, so the caller sees no duplicates and the logging
          // below is skipped.
          FoundDuplicates = 0;
          cancellationToken?.Cancel();
          return nonDuplicatesList.ToArray();
        }
      }

      if(FoundDuplicates > 0)
      {
        m_duplicatesCheck.LogDuplicatesCheckResults();
        // Dropped paths are the candidates absent from the kept list, e.g. candidates a, b, c with
        // kept a and c report only b.
        if(argEventLogger != null)
          m_duplicatesCheck.DuplicatesCheckEventLogExecute(argCandidateFiles.Where(i => !nonDuplicatesList.Contains(i)).ToList(), argEventLogger.LogInfo);
      }

      return nonDuplicatesList.ToArray();
    }
  }
}
