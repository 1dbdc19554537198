namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.DestinationProcessing;
  using ALLATO.ModelEntities.FeatureSpecific;
  using GARTARO.ResharperAnnotations;
  using System;

  #endregion

  /// <summary>
  /// Defines an interface that all containers (document, application resources...)
  /// for destination processing settings (scales, outputjpegs) must implement.
  /// </summary>
  public interface IDestinationProcessingSettingsProvider : IAvailableProcessingDestinations
  {

    /// <summary>
    /// Creates and add new user destination.
    /// </summary>
    /// <param name="argCopyFrom">Copy from.</param>
    /// <returns>Created destination.</returns>
    [CanBeNull]
    IDestinationProcessingSettings CreateAndAddNewUserDestination(IDestinationProcessingSettings argCopyFrom);

    /// <summary>
    /// Creates and add new user destination to given folder.
    /// </summary>
    /// <param name="argCopyFrom">Copy from.</param>
    /// <param name="argFolder">Target folder.</param>
    /// <returns>Created destination.</returns>
    [CanBeNull]
    IDestinationProcessingSettings CreateAndAddNewUserDestinationToFolder(IDestinationProcessingSettings argCopyFrom, string argFolder);

    /// <summary>
    /// Creates and add new user folder.
    /// </summary>
    /// <returns>Created folder.</returns>
    [CanBeNull]
    RecipeFolder CreateAndAddNewUserDestinationFolder();

    /// <summary>
    /// Gets the default destination by identifier.
    /// </summary>
    /// <param name="argDestination">The destination identifier.</param>
    /// <returns>Destination with the given identifier.</returns>
    IDestinationProcessingSettings GetDefaultDestinationByIdentifier(RecipeIdentifier argDestination);

    /// <summary>
    /// Duplicates the folder.
    /// </summary>
    /// <param name="argFolder">Folder to duplicate.</param>
    /// <returns>Duplicated folder.</returns>
    [CanBeNull]
    RecipeFolder DuplicateFolder(RecipeFolder argFolder);

    /// <summary>
    /// Duplicates the destination.
    /// </summary>
    /// <param name="argDestination">Destination to duplicate.</param>
    /// <returns>Duplicated destination.</returns>
    [CanBeNull]
    IDestinationProcessingSettings DuplicateDestination(IDestinationProcessingSettings argDestination);

    /// <summary>
    /// If this is a user destination, remove it.
    /// </summary>
    /// <param name="argDestination">Dest.</param>
    void RemoveDestination(IDestinationProcessingSettings argDestination);

    /// <summary>
    /// Moves right destination to certain index.
    /// </summary>
    /// <param name="argDest">Destination to move.</param>
    /// <param name="argNewIndex">New index.</param>
    void MoveDestinationToIndex(IDestinationProcessingSettings argDest, int argNewIndex);

    /// <summary>
    /// Moves recipe to folder.
    /// </summary>
    /// <param name="argRecipe">Recipe to move.</param>
    /// <param name="argTargetFolderName">Target folder.</param>
    /// <param name="argTargetIndex">Target index.</param>
    /// <returns>True if operation was successful.</returns>
    bool MoveRecipeToFolder(IDestinationProcessingSettings argRecipe, string argTargetFolderName, int argTargetIndex);

    /// <summary>
    /// Moves recipe from folder to root.
    /// </summary>
    /// <param name="argRecipe">Recipe to move.</param>
    /// <returns>True if operation was successful.</returns>
    bool MoveRecipeFromFolderToRoot(IDestinationProcessingSettings argRecipe);

    /// <summary>
    /// Renames destination programatically.
    /// If try to rename system destinations it will continue working and return false.
    /// Will soft fail when new name is invalid.
    /// </summary>
    /// <param name="argDestination">Destination to rename.</param>
    /// <param name="argNewName">New name.</param>
    /// <returns>True if rename was successful.</returns>
    bool RenameDestination(IDestinationProcessingSettings argDestination, string argNewName);

    /// <summary>
    /// Renames folder.
    /// </summary>
    /// <param name="argFolder">Folder to rename.</param>
    /// <param name="argNewName">New name.</param>
    /// <returns>True if operation was successful.</returns>
    bool RenameFolder(RecipeFolder argFolder, string argNewName);

    /// <summary>
    /// If is user folder removes the folder.
    /// </summary>
    /// <param name="argFolder">Folder to remove.</param>
    void RemoveFolder(RecipeFolder argFolder);

    /// <summary>
    /// Moves folder by index.
    /// </summary>
    /// <param name="selectedFolder">Selected folder.</param>
    /// <param name="demandedIndex">Demanded index.</param>
    void MoveFolderToIndex(RecipeFolder selectedFolder, int demandedIndex);

    /// <summary>
    /// Fired by the collection after selection of one or more destination has changed.
    /// </summary>
    event EventHandler SelectionCollectionChanged;

    /// <summary>
    /// Occurs after destinations have been reordered.
    /// </summary>
    event EventHandler DestinationsReordered;

    /// <summary>
    /// Fired after a property of a destination has changed.
    /// </summary>
    event EventHandler<DestinationPropertyChangedEventArgs> DestinationPropertyChanged;

    /// <summary>
    /// Fired before renaming the destination and allows the consumer to cancel the operation.
    /// </summary>
    event EventHandler<BeforeRenamingDestinationEventArgs> BeforeRenamingDestination;
  }
}
