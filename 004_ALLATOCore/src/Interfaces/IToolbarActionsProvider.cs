namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Windows;

  #endregion

  /// <summary>
  /// Exposes toolbar related actions that allow consumers such as plugins to modify the state of toolbar.
  /// </summary>
  public interface IToolbarActionsProvider
  {
    /// <summary>
    /// Indicates whether provided tool is present in the toolbar.
    /// </summary>
    /// <param name="argItemId">Item id.</param>
    /// <returns>Result.</returns>
    bool ToolExistsInToolbar(string argItemId);

    /// <summary>
    /// Creates a new tool <see cref="Activation"/> when <see cref="ToolExistsInToolbar"/> returned false for <paramref name="argItemId"/>.
    /// Inserts item directly to toolbar as <see cref="System.Windows.Controls.Primitives.ToggleButton"/>.
    /// After being inserted, the custom tool will be able to be shown and hidden in customization state of the toolbar.
    /// </summary>
    /// <param name="argItemId">Item id of tool to be inserted. Must not be null, and also unique for all tools inserted this way.</param>
    /// <param name="argPosition">Position in index where the item will be inserted if not already in the toolbar.</param>
    void InsertToolInToolbar(string argItemId, int argPosition);

    /// <summary>
    /// Updates live tool icon displayed in the toolbar. <see cref="Activation"/>.
    /// </summary>
    /// <param name="argDisplayWarning">Decides wether warning symbol should me displayed.</param>
    void UpdateLiveToolStatusIcon(bool argDisplayWarning);
  }
}
