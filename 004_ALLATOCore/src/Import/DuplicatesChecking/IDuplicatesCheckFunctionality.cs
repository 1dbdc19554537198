/*
 * Checks a non-null list of candidate file paths for duplicates, with cancellation, and returns a
 * list of paths. It also logs duplicate results, one route using a caller-supplied logging
 * delegate.
 */
using System.Collections.Generic;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.DuplicatesChecking;

public interface IDuplicatesCheckFunctionality
{
    List<string> CheckIfNoDuplicateExists([NotNull] List<string> argCandidateFiles,
        CancellationToken argCancellationToken);
    
    void LogDuplicatesCheckResults();

    void DuplicatesCheckEventLogExecute([NotNull] List<string> argDiscoveredDuplicates,
        [NotNull] Func<string, string, bool, bool> argLogEvent);
}
