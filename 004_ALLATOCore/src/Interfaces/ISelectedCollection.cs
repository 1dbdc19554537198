namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.ModelEntities;

  #endregion

  /// <summary>
  /// Represents selected collection (and limited version of the collection).
  /// </summary>
  /// <remarks>The same collection may be selected multiple times.</remarks>
  public interface ISelectedCollection
  {
    /// <summary>
    /// Gets collection that is selected.
    /// </summary>
    ICollection Collection { get; }

    /// <summary>
    /// Gets the attributes.
    /// </summary>
    string Attributes { get; }
  }
}
