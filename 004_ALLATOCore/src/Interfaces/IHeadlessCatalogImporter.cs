/*
 * Declares one import operation over a list of files, returning a bool.
 */
using ALLATO.Core.Import;
using ALLATO.FileSystem;
using GARTARO.ResharperAnnotations;
using System.Collections.Generic;

namespace ALLATO.Core.Interfaces
{
  public interface IHeadlessCatalogImporter
  {
    /// <summary>
    /// Every reference argument is annotated NotNull, so callers must not pass null.
    /// </summary>
    bool PerformSilentImport(
      [NotNull] List<string> argFiles,
      [NotNull] IFileSystem argFileSystem,
      [NotNull] IImportSettings argImporterSettings,
      [NotNull] IImportHelperFunctionsProvider argFunctionsProvider,
      bool argSelectFirst);
  }
}
