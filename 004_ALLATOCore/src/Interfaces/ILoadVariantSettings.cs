namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.ModelEntities;
  using ALLATO.Core.ModelEntities.Persistency;

  #endregion

  /// <summary>
  /// Load VariantSettings.
  /// </summary>
  public interface ILoadVariantSettings : ILoadSettings, IDatabaseVariantData
  {
    /// <summary>
    /// Loads associated data.
    /// </summary>
    /// <returns>Result of loading.</returns>
    bool LoadFully();

    /// <summary>
    /// Loads essential associated data.
    /// </summary>
    void LoadPartially();

    /// <summary>
    /// Gets variant settings or null if not loaded yet.
    /// </summary>
    VariantSettings VariantSettings { get; }
  }
}
