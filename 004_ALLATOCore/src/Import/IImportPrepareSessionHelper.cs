/*
 * Prepares a session import and returns a consumer collection with a string.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Import;

public interface IImportPrepareSessionHelper
{
    (IImportedImageConsumerCollection, string) PrepareForSessionImport(IImportSettings argImporterSettings);
}
