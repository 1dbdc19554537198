using System.Collections.Concurrent;

namespace ALLATO.Core.Import;

/// <summary>
/// Background file discovery that feeds candidate paths into a blocking collection, and can be
/// stopped or waited on with a timeout.
/// </summary>
public interface IImporterGetFilesTask
{
    bool IsCompleted { get; }
    bool Result { get; }
    BlockingCollection<string> CandidateFiles { get; }

    void Stop();
    void Wait(int argTimeout);
}
