/*
 * One call that imports the given files to a path and returns a bool.
 */
namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;

  #endregion

  public interface IHeadlessImporter
  {
    bool PerformSilentImport(IList<string> argFiles, bool argSelectFirst, string argImportToPath);
  }
}
