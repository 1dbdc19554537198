namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Windows.Media.Animation;

  #endregion

  /// <summary>
  /// List of properties provided in ICapturePilotServerSettingsProvider.
  /// </summary>
  public static class PropertiesICapturePilotServerSettingsProvider
  {
    /// <summary>
    /// CapturePilotServerReadOnlyMode.
    /// </summary>
    public const string CapturePilotServerReadOnlyModeProperty = "CapturePilotServerReadOnlyMode";

    /// <summary>
    /// CapturePilotPortByUser.
    /// </summary>
    public const string CapturePilotPortSetByUserProperty = "CapturePilotPortSetByUser";

    /// <summary>
    /// CapturePilotPassword.
    /// </summary>
    public const string CapturePilotPasswordProperty = "CapturePilotPassword";

    /// <summary>
    /// CapturePilotPort.
    /// </summary>
    public const string CapturePilotPortProperty = "CapturePilotPort";

    /// <summary>
    /// CapturePilotWebPort.
    /// </summary>
    public const string CapturePilotWebPortProperty = "CapturePilotWebPort";

    /// <summary>
    /// CapturePilotName.
    /// </summary>
    public const string CapturePilotNameProperty = "CapturePilotName";

    /// <summary>
    /// CapturePilotCanSetColorTagging.
    /// </summary>
    public const string CapturePilotCanSetColorTaggingProperty = "CapturePilotCanSetColorTagging";

    /// <summary>
    /// CapturePilotCanSetRatingWeb.
    /// </summary>
    public const string CapturePilotCanSetRatingWebProperty = "CapturePilotCanSetRatingWeb";

    /// <summary>
    /// CapturePilotCanSetColorTaggingWeb.
    /// </summary>
    public const string CapturePilotCanSetColorTaggingWebProperty = "CapturePilotCanSetColorTaggingWeb";

    /// <summary>
    /// CapturePilotCanPublishApps.
    /// </summary>
    public const string CapturePilotCanPublishAppsProperty = "CapturePilotCanPublishApps";

    /// <summary>
    /// CapturePilotCanPublishWeb.
    /// </summary>
    public const string CapturePilotCanPublishWebProperty = "CapturePilotCanPublishWeb";

    /// <summary>
    /// CapturePilotWebPortOnlineSetByUser.
    /// </summary>
    public const string CapturePilotWebPortSetByUserProperty = "CapturePilotWebPortSetByUser";

    /// <summary>
    /// CapturePilotCanSetRating.
    /// </summary>
    public const string CapturePilotCanSetRatingProperty = "CapturePilotCanSetRating";

    /// <summary>
    /// CapturePilotCanCapture.
    /// </summary>
    public const string CapturePilotCanCaptureProperty = "CapturePilotCanCapture";

    /// <summary>
    /// CapturePilotCanAdjustImages.
    /// </summary>
    public const string CapturePilotCanAdjustImagesProperty = "CapturePilotCanAdjustImages";

    /// <summary>
    /// CapturePilotWebServerTheme.
    /// </summary>
    public const string CapturePilotWebServerThemeProperty = "CapturePilotWebServerTheme";
  }

  /// <summary>
  /// List of properties provided in ICaptureSettingsProvider.
  /// </summary>
  public static class PropertiesICaptureSettingsProvider
  {
    /// <summary>
    /// CaptureNamingCounter.
    /// </summary>
    public const string CaptureNamingCounterProperty = "CaptureNamingCounter";

    /// <summary>
    /// CaptureNamingName.
    /// </summary>
    public const string CaptureNamingNameProperty = "CaptureNamingName";

    /// <summary>
    /// Obsolescent. Back compatibility - meaning free naming without tokens.
    /// </summary>
    public const string CaptureNamingFormatProperty = "CaptureNamingFormat";

    /// <summary>
    /// CaptureNamingTokenBasedFormat.
    /// </summary>
    public const string CaptureNamingTokenBasedFormatProperty = "CaptureNamingTokenBasedFormat";

    /// <summary>
    /// CaptureNamingCounterIncrement.
    /// </summary>
    public const string CaptureNamingCounterIncrementProperty = "CaptureNamingCounterIncrement";
  }

  /// <summary>
  /// List of properties provided in IImportSettingsProvider.
  /// </summary>
  public static class PropertiesIImportSettingsProvider
  {
    /// <summary>
    /// ImportNamingCounter.
    /// </summary>
    public const string ImportNamingCounterProperty = "ImportNamingCounter";

    /// <summary>
    /// ImportNamingCounterIncrement.
    /// </summary>
    public const string ImportNamingCounterIncrementProperty = "ImportNamingCounterIncrement";
  }

  /// <summary>
  /// IObservablePathProvider fields.
  /// </summary>
  public static class PropertiesIObservablePathProvider
  {
    /// <summary>
    /// IsOnline.
    /// </summary>
    public const string IsOnlineProperty = "IsOnline";

    /// <summary>
    /// IsReadOnly.
    /// </summary>
    public const string IsReadOnlyProperty = "IsReadOnly";
  }

  /// <summary>
  /// IOutputRecipe revised fields.
  /// </summary>
  public static class PropertiesIOutputRecipeProvider
  {
    /// <summary>
    /// OutputRecipes.
    /// </summary>
    public const string OutputRecipesProperty = "OutputRecipes";
  }

  /// <summary>
  /// IPath fields.
  /// </summary>
  public static class PropertiesIPathProvider
  {
    /// <summary>
    /// AbsoluteFileSystemPath.
    /// </summary>
    public const string ABSOLUTE_FILESYSTEM_PATH_PROPERTY = "AbsoluteFileSystemPath";

    /// <summary>
    /// PathType.
    /// </summary>
    public const string PathTypeProperty = "PathType";

    /// <summary>
    /// IsPathResolved.
    /// </summary>
    public const string IsPathResolvedProperty = "IsPathResolved";

    /// <summary>
    /// CanChangePath.
    /// </summary>
    public const string CanChangePathProperty = "CanChangePath";

    /// <summary>
    /// DisplayPath.
    /// </summary>
    public const string DisplayPathProperty = "DisplayPath";

    /// <summary>
    /// DisplayName.
    /// </summary>
    public const string DisplayNameProperty = "DisplayName";
  }

  /// <summary>
  /// List of properties provided in ISelectedCollectionsProvider .
  /// </summary>
  public static class PropertiesISelectedCollectionsProvider
  {
    /// <summary>
    /// PrimarySelectedCollection.
    /// </summary>
    public const string PrimarySelectedCollectionProperty = "PrimarySelectedCollection";
  }
}
