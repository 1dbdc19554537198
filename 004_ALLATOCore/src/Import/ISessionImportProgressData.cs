/*
 * Current session import stage, plus overall progress, which may be null.
 */
namespace ALLATO.Core.Import;

public interface ISessionImportProgressData
{
    SessionImportStage CurrentStage { get; }
    double? TotalOperationProgress { get; }
}
