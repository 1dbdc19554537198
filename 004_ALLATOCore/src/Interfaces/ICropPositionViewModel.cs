/*
 * A settable crop position with its own PropertyChanged event, declared here rather than inherited
 * from INotifyPropertyChanged.
 */
namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.ComponentModel;

  #endregion

  public interface ICropPositionViewModel
  {
    CropPositionEnum SelectedPosition { get; set; }

    event PropertyChangedEventHandler PropertyChanged;
  }
}
