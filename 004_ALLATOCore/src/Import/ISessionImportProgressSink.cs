/*
 * Receives session import progress data through a single callback.
 */
namespace ALLATO.Core.Import;

public interface ISessionImportProgressSink
{
    void ProgressChanged(ISessionImportProgressData data);
}
