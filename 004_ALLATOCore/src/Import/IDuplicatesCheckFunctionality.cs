/*
 * Declares the duplicate-check contract: filter candidate file paths under a cancellation token,
 * log the results, and pass the duplicates found to a logging callback the caller supplies.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import
{
    public interface IDuplicatesCheckFunctionality
    {
        List<string> CheckIfNoDuplicateExists([NotNull] List<string> argCandidateFiles, CancellationToken argCancellationToken);
        void LogDuplicatesCheckResults();
        void DuplicatesCheckEventLogExecute([NotNull] List<string> argDiscoveredDuplicates,
            [NotNull] Func<string, string, bool, bool> argLogEvent);
    }
}
