namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;
  using ALLATO.Core.ModelEntities;
  using GARTARO.ResharperAnnotations;

  #endregion

  /// <summary>
  /// Exposes MainForm actions to external consumers, such as plugins.
  /// </summary>
  public interface IMainFormActionsProvider
  {
    /// <summary>
    /// Performs import of given files.
    /// </summary>
    /// <param name="argFiles">File paths.</param>
    /// <param name="argSelectFirst">Select first import.</param>
    /// <param name="argDocument">Active document.</param>
    /// <param name="argImportTo">Import to path set explicitly by a plugin. If null will use values from user interface.</param>
    void PerformSilentImport([NotNull] IList<string> argFiles, bool argSelectFirst, [CanBeNull] IBriviVelDocument argDocument = null, [CanBeNull] string argImportTo = null);
  }
}
