namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.DestinationProcessing;
  using System.Collections.Generic;
  using System.ComponentModel;

  #endregion

  // Define a recipe collection.
  public interface IRecipeCollection : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets a value indicating whether show only enabled destinations.
    /// </summary>
    bool ShowEnabledOnly { get; }

    /// <summary>
    /// Gets list of folders.
    /// </summary>
    IReadOnlyList<RecipeFolder> RecipeFolderList { get; }

    /// <summary>
    /// Gets list of all recipes.
    /// </summary>
    IReadOnlyList<IDestinationProcessingSettings> RecipeList { get; }

    /// <summary>
    /// Gets list of default recipes.
    /// </summary>
    IReadOnlyList<IDestinationProcessingSettings> DefaultDestinations { get; }

    /// <summary>
    /// Gets active recipe list.
    /// </summary>
    IReadOnlyList<IDestinationProcessingSettings> ActiveRecipeList { get; }

    /// <summary>
    /// Gets selected destination.
    /// </summary>
    IDestinationProcessingSettings SelectedDestination { get; }

    /// <summary>
    /// Gets folder that is selected instead of destination.
    /// </summary>
    RecipeFolder SelectedFolder { get; }
  }
}
