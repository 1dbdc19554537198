/*
 * Describes a named command with text, tooltip, checked and enabled state that raises
 * property-change notifications.
 */
using System.ComponentModel;

namespace ALLATO.Core.Interfaces
{
  public interface IBriviVelCommand : INotifyPropertyChanged
  {
    string ToolTip { get; set; }

    string Text { get; set; }

    bool Checked { get; set; }

    string Name { get; }

    bool CanExecute { get; set; }

    void Execute();

    void Update();
  }
}
