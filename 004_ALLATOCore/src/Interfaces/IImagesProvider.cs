namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;
  using System.ComponentModel;

  #endregion

  /// <summary>
  /// Provides images of a document.
  /// </summary>
  public interface IImagesProvider : IDocumentProvider, INotifyPropertyChanged
  {
    /// <summary>
    /// Gets the images.
    /// </summary>
    IEnumerable<IImage> Images { get; }
  }
}
