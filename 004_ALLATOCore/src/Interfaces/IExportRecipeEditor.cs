namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.DestinationProcessing;
  using System.ComponentModel;
  using ALLATO.Core.Export;
  using ALLATO.ModelEntities.FeatureSpecific;

  #endregion

  /// <summary>
  /// The exported recipe editor.
  /// </summary>
  public interface IExportRecipeEditor : IRecipeCollection, INotifyPropertyChanged
  {
    /// <summary>
    /// Gets or sets selected destination (or folder) changed.
    /// </summary>
    ExportRecipeEditor.OnSelectedDestinationChanged DestinationChanged { get; set; }

    /// <summary>
    /// Checks if a destination is active (enabled).
    /// </summary>
    /// <param name="argRecipe">Recipe to check.</param>
    /// <returns>True if recipe is active (or enabled).</returns>
    bool IsRecipeActive(RecipeIdentifier argRecipe);

    /// <summary>
    /// Checks if a destination is visible.
    /// </summary>
    /// <param name="argRecipe">Recipe to check.</param>
    /// <returns>True if recipe is visible.</returns>
    bool IsRecipeVisible(RecipeIdentifier argRecipe);

    /// <summary>
    /// Gets a value indicating whether this instance is selected item the last one in list (no user processing recipes).
    /// </summary>
    bool CanRemoveSelectedItem { get; }

    /// <summary>
    /// Adds the new recipe.
    /// </summary>
    /// <param name="argRecipeToCopyFrom">The recipe to copy from.</param>
    /// <param name="argToFolderName">Folder name.</param>
    void AddNewRecipeToFolder(RecipeIdentifier argRecipeToCopyFrom, string argToFolderName);

    /// <summary>
    /// Adds the new recipe, duplicating the selected one.
    /// </summary>
    /// <param name="argIsAutoCreated">If set to <c>true</c> [arg is auto created].</param>
    void AddNewRecipe(bool argIsAutoCreated = false);

    /// <summary>
    /// Adds a new folder.
    /// </summary>
    void AddNewFolder();

    /// <summary>
    /// Adds a default recipe.
    /// </summary>
    /// <param name="argDestination">The destination.</param>
    /// <param name="argAddToFolderName">Name of the folder to add the recipe to.</param>
    void AddDefaultRecipe(RecipeIdentifier argDestination, string argAddToFolderName = null);

    /// <summary>
    /// Deletes the selected item (it will move index down first).
    /// If a destination is selected, it will be deleted. If a folder is selected, it will be deleted.
    /// </summary>
    /// <param name="warningDialogConfirmDeleteFolder">Warning dialog confirm delete folder handler.</param>
    void DeleteSelectedItem(System.Func<string, bool> warningDialogConfirmDeleteFolder);

    /// <summary>
    /// Duplicates the selected recipe.
    /// </summary>
    void DuplicateSelectedRecipe();

    /// <summary>
    /// Activates a destination setting.
    /// </summary>
    /// <param name="argDestination">Destination to activate.</param>
    void ActivateDestinationSetting(RecipeIdentifier argDestination);

    /// <summary>
    /// Deactivates a destination setting.
    /// </summary>
    /// <param name="argDestination">Destination to deactivate.</param>
    void DeactivateDestinationSetting(RecipeIdentifier argDestination);

    /// <summary>
    /// Sets the selected destination or folder.
    /// </summary>
    /// <param name="argNewDestination">New destination.</param>
    void SetSelectedDestinationOrFolder(RecipeIdentifier argNewDestination);

    /// <summary>
    /// Moves selected destination to new index.
    /// </summary>
    /// <param name="argNewIndex">New index.</param>
    void MoveSelectedDestination(int argNewIndex);

    /// <summary>
    /// Moves selected recipe to folder.
    /// </summary>
    /// <param name="argTargetFolderName">Target folder.</param>
    /// <param name="argTargetIndex">Target index.</param>
    /// <returns>True if operation was successful.</returns>
    bool MoveSelectedRecipeToFolder(string argTargetFolderName, int argTargetIndex);

    /// <summary>
    /// Renames selected destination.
    /// </summary>
    /// <param name="argNewName">New name.</param>
    /// <param name="argUpdateSelection">Update selection.</param>
    /// <returns>True if operation was successful.</returns>
    bool RenameSelectedDestination(string argNewName, bool argUpdateSelection);

    /// <summary>
    /// Renames selected folder.
    /// </summary>
    /// <param name="argNewName">New name.</param>
    /// <returns>True if operation was successful.</returns>
    bool RenameSelectedFolder(string argNewName);

    /// <summary>
    /// Moves selected folder by index.
    /// </summary>
    /// <param name="demandedIndex">Demanded index.</param>
    void MoveSelectedFolder(int demandedIndex);
  }
}
