namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.Adjustments;

  #endregion

  /// <summary>
  /// Defines resolution of conflict that arises while performing a paste operation.
  /// </summary>
  public interface IPasteProblemResolution
  {
    /// <summary>
    /// Gets type of paste problem this resolution is for.
    /// </summary>
    PasteProblemType ProblemType { get; }
  }
}
