namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;
  using System.ComponentModel;
  using ALLATO.Core.ModelEntities.Persistency;
  using ALLATO.ModelEntities;
  using GARTARO.ResharperAnnotations;

  #endregion

  /// <summary>
  /// Load ImageSettings.
  /// </summary>
  public interface ILoadImageSettings : ILoadSettings, IDatabaseImageData, INotifyPropertyChanged
  {
    /// <summary>
    /// Loads associated data.
    /// </summary>
    /// <param name="image">IImage. Do not need to pass a parameter if the image is in the cache.</param>
    /// <param name="settings">Already created ImageSettings or null. If settings is null, creates a new one.</param>
    /// <returns>IImageSettings.</returns>
    ImageSettings LoadFully(IImage image, ImageSettings settings);

    /// <summary>
    /// Load ImageSettings partially.
    /// </summary>
    /// <param name="image">IImage. Do not need to pass a parameter if the image is in the cache.</param>
    /// <returns>IImageSettings.</returns>
    ImageSettings LoadPartially(IImage image);

    /// <summary>
    /// Gets variants needed to be loaded.
    /// </summary>
    IEnumerable<ILoadVariantSettings> VariantSettingsLoader { get; }

    /// <summary>
    /// Gets metadata.
    /// </summary>
    [CanBeNull]
    IPropertySet Metadata { get; }
  }
}
