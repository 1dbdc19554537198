/*
 * Starts an image import, reports progress and completion through events, and can cancel
 * asynchronously.
 */
using System.ComponentModel;

namespace ALLATO.Core.Import;

public interface IDocumentImageImportManager
{
    event ImportProgressChangedEventHandler ImportProgressChanged;
    event RunWorkerCompletedEventHandler ImportCompleted;

    bool IsImporting { get; }
    bool ImportImages(ImportArgs argImportArgs);
    void CancelImportAsync();
}
