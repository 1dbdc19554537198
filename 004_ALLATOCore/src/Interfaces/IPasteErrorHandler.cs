namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.Adjustments;
  using System.Collections.Generic;

  #endregion

  /// <summary>
  /// Defines object that manages presentation paste errors to the user and resolving
  /// resolving paste conflicts based on user response.
  /// </summary>
  public interface IPasteErrorHandler
  {
    /// <summary>
    /// Gets a value indicating whether paste operation should be aborted.
    /// </summary>
    bool Aborted { get; }

    /// <summary>
    /// Gets the resolver to be used for resolving conflicts.
    /// </summary>
    /// <param name="argErrors">Paste errors.</param>
    /// <returns>Resolver to be used.</returns>
    IPasteProblemResolver GetResolver(IList<IEntryPasteProblem> argErrors);

    /// <summary>
    /// Indicates whether a paste of clone layers operation will continue in same dimensions.
    /// </summary>
    /// <param name="argErrors">Paste errors.</param>
    void HealCloneLayersInDifferentDimensionsApplied(IList<IEntryPasteProblem> argErrors);
  }
}
