/*
 * Receives import progress: steps finished, total steps, overall progress, and whether progress is
 * defined.
 */
namespace ALLATO.Core.Import;

public interface IImportImagesProgressSink
{
    void OnImportProgressChanged(int argFinishedSteps, int argTotalSteps, double argTotalProgress, bool argIsDefined);
}
