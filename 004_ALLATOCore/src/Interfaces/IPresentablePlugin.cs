namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using GARTARO.ResharperAnnotations;
  using System;
  using System.ComponentModel;

  #endregion

  /// <summary>
  /// IPresentablePlugin.
  /// </summary>
  public interface IPresentablePlugin : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets the plugin.
    /// </summary>
    [NotNull]
    Plugin Plugin { get; }

    /// <summary>
    /// Gets or sets the name of the plugin.
    /// </summary>
    /// <value>The name of the plugin.</value>
    string PluginName { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <value>The version.</value>
    string Version { get; set; }

    /// <summary>
    /// Gets or sets the image.
    /// </summary>
    /// <value>The image.</value>
    System.Windows.Media.ImageSource Image { get; set; }

    /// <summary>
    /// Gets or sets the support URL.
    /// </summary>
    /// <value>The support URL.</value>
    Uri SupportUrl { get; set; }

    /// <summary>
    /// Gets or sets the manufacturer.
    /// </summary>
    /// <value>The manufacturer.</value>
    string Manufacturer { get; set; }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>The description.</value>
    string Description { get; }

    /// <summary>
    /// Gets or sets the relative path.
    /// </summary>
    /// <value>The relative path.</value>
    string RelativePath { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
    bool IsEnabled { get; }

    /// <summary>
    /// Gets a value indicating whether this instance can uninstall.
    /// </summary>
    /// <value><c>true</c> if this instance can uninstall; otherwise, <c>false</c>.</value>
    bool CanUninstall { get; }

    /// <summary>
    /// Gets a value indicating whether this instance can be disabled.
    /// </summary>
    /// <value><c>true</c> if this instance can be disabled; otherwise, <c>false</c>.</value>
    bool CanDisable { get; }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    PluginId Id { get; }

    /// <summary>
    /// Gets the capabilities CSV.
    /// </summary>
    /// <value>The capabilities CSV.</value>
    string CapabilitiesCsv { get; }
  }
}
