namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.ComponentModel;
using ALLATO.Core.ModelEntities;

  #endregion

  /// <summary>
  /// IDocumentProvider
  /// </summary>
  public interface IDocumentProvider : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets the document.
    /// </summary>
    IBriviVelDocument Document { get; }
  }
}
