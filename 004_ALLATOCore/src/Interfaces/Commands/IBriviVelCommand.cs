namespace ALLATO.Core.Interfaces.Commands
{
  using System.ComponentModel;

  /// <summary>
  /// Core implementation of ICommand.
  /// </summary>
  public interface IBriviVelCommand : INotifyPropertyChanged
  {
    /// <summary>
    /// Tool Tip Text.
    /// </summary>
    string ToolTip { get; set; }

    /// <summary>
    /// Text displayed.
    /// </summary>
    string Text { get; set; }

    /// <summary>
    /// Checked value.
    /// </summary>
    bool Checked { get; set; }

    /// <summary>
    /// Item name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets or sets a value indicating whether can execute.
    /// </summary>
    bool CanExecute { get; set; }

    /// <summary>
    /// Execute command.
    /// </summary>
    void Execute();

    /// <summary>
    /// Update Status.
    /// </summary>
    void Update();
  }
}
