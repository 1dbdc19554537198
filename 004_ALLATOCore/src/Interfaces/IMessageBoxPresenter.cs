namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Presents message boxes.
  /// </summary>
  public interface IMessageBoxPresenter
  {
    /// <summary>
    /// Shows the static message box.
    /// </summary>
    /// <param name="argTitle">The title.</param>
    /// <param name="argDescription">The description.</param>
    void Show(string argTitle, string argDescription);
  }
}
