/*
 * Import progress callback whose parameters match
 * IImportImagesProgressSink.OnImportProgressChanged.
 */
namespace ALLATO.Core.Import;

public delegate void ImportProgressChangedEventHandler(int FinishedSteps, int TotalSteps,
    double TotalProgress, bool IsDefined);
