namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.ComponentModel;

  #endregion

  /// <summary>
  /// Object that provides logic about the image processing output.
  /// </summary>
  public interface IDestinationLocationManager : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets or sets target location.
    /// </summary>
    string TargetLocation { get; set; }

    /// <summary>
    /// Resets the given settings.
    /// </summary>
    void Reset();
  }
}
