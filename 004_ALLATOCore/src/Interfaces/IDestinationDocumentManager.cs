namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.DestinationProcessing;
  using ALLATO.Core.ModelEntities;
  using ALLATO.ModelEntities.FeatureSpecific;
  using GARTARO.ResharperAnnotations;
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;

  #endregion

  /// <summary>
  /// Document specific operations.
  /// </summary>
  public interface IDestinationDocumentManager : IDisposable
  {
    /// <summary>
    /// Event fired after the selected destination has changed.
    /// </summary>
    event EventHandler<SelectedDestinationChangedArgs> SelectedDestinationChanged;

    /// <summary>
    /// Event fired after the eleceted destination property changed.
    /// </summary>
    event EventHandler<PropertyChangedEventArgs> SelectedDestinationPropertyChanged;

    /// <summary>
    /// Gets or sets current selected destination in document.
    /// </summary>
    IDestinationProcessingSettings SelectedDestination { get; set; }

    /// <summary>
    /// Gets or sets the selected folder.
    /// </summary>
    RecipeFolder SelectedFolder { get; set; }

    /// <summary>
    /// Gets enabled destinations.
    /// </summary>
    ReadOnlyCollection<IDestinationProcessingSettings> EnabledDestinations { get; }

    /// <summary>
    /// Gets the document.
    /// </summary>
    [CanBeNull]
    IBriviVelDocument Document { get; }

    /// <summary>
    /// Check, if the current repository has an associated default
    /// that can be checked and is unchecked (and vice versa).
    /// </summary>
    void CheckForDefault();

    /// <summary>
    /// Reset settings for all destinations.
    /// </summary>
    void ResetSettings();

    /// <summary>
    /// Reset folder and filename for recent recipe.
    /// </summary>
    void ResetLocationSettingsForSelectedRecipe();

    /// <summary>
    /// Sets the selected destination or folder.
    /// </summary>
    /// <param name="argRecipe">The recipe.</param>
    void SetSelectedDestinationOrFolderByIdentifier(RecipeIdentifier argRecipe);

    /// <summary>
    /// Ensures that at least one destination is selected.
    /// </summary>
    /// <param name="argEnsureChecked">Ensure checked.</param>
    void EnsureAtLeastOneDestinationIsSelected(bool argEnsureChecked);

    /// <summary>
    /// Selects last destination settings, that means that it selects default (manual), or last used destination or default quick recipe if available.
    /// </summary>
    void SelectLastSettings();
  }
}
