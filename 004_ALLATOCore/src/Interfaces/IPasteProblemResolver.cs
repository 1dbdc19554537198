namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.Adjustments;
  using System.Collections.Generic;

  #endregion

  /// <summary>
  /// Defines object that resolves problems that may arise when performing
  /// paste operation.
  /// </summary>
  public interface IPasteProblemResolver
  {
    /// <summary>
    /// Gets readonly list of problem resolutions to be used while resolving conflicts.
    /// </summary>
    IList<IPasteProblemResolution> Resolutions { get; }

    /// <summary>
    /// Resolve problems.
    /// </summary>
    /// <param name="argErrors">Paste operation errors.</param>
    void Resolve(IList<IEntryPasteProblem> argErrors);
  }
}
