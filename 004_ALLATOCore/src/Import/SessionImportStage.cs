/*
 * Stages of a session import, declared from initialization to finalization.
 */
namespace ALLATO.Core.Import;

public enum SessionImportStage
{
    Initialization,
    DatabaseReadout,
    ImportOfImages,
    Finalization
}
