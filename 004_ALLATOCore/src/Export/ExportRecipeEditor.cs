/*
 * Edits the export destinations (recipes) and folders held by a destination provider, records
 * which recipes are enabled in the current document, and keeps the selection held by a document
 * manager in step. Each add, duplicate, delete, rename or move call first changes the data through
 * the provider, then adds or removes output recipes on the document, then requests a new selection
 * from the document manager. Events from the provider, the document manager, the show-enabled
 * setting and the document are relayed as PropertyChanged using the static name strings, and
 * CanRemove is re-raised whenever the selection or the enabled set changes. A one-shot flag set
 * just before a newly created item is selected is passed to DestinationChanged on the next
 * selection change and then cleared. Dispose detaches every handler that the constructor and
 * SetDocument attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework.Settings;
using ALLATO.ModelEntities.FeatureSpecific;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Export
{
    /// <summary>
    /// Holds no recipe data of its own; every list and the selection are read live from the two
    /// managers, so results change as soon as theirs do.
    /// </summary>
    public sealed class ExportRecipeEditor : IExportRecipeEditor
    {
        /// <summary>
        /// The bool argument is true only for the first selection change after AddNewRecipe (not
        /// auto-created), AddNewFolder, or AddNewRecipeToFolder without a source recipe.
        /// </summary>
        public delegate void OnSelectedDestinationChanged(
            IDestinationProcessingSettings argSettings, 
            bool argActivateEditMode,
            RecipeFolder argSelectedFolder);

        /// <summary>
        /// These strings are the names listeners receive in PropertyChanged, so listeners must
        /// compare against them rather than against the C# property names.
        /// </summary>
        public static readonly string ActiveRecipeProperty = "ActiveRecipe";
        public static readonly string RecipeCollectionProperty = "RecipeCollection";
        public static readonly string ShowOnlyEnabledProperty = "ShowEnabledOnly";
        public static readonly string CanRemoveRecipeProperty = "CanRemove";

        #region Members


        /// <summary>
        /// May be null, in which case ActivateDestinationSetting and DeactivateDestinationSetting
        /// do nothing and only viewing works.
        /// </summary>
        private IBriviVelDocument m_document;

        /// <summary>
        /// The persisted show-enabled-only flag; its own PropertyChanged is forwarded as
        /// ShowEnabledOnly and CanRemove.
        /// </summary>
        private ISettingsProvider<bool> ShowEnabledOnlySetting
        {
            get;
        }

        public IDestinationDocumentManager DestinationDocumentManager
        {
            get;
        }

        public IDestinationProcessingSettingsProvider DestinationManager
        {
            get;
        }

        /// <summary>
        /// One-shot flag read and cleared by the selection-changed handler; it must be set before
        /// the selection request that should consume it.
        /// </summary>
        private bool m_setNewItemInEditMode;

        /// <summary>
        /// Invoked from the document manager's selection-changed event with the new destination,
        /// the edit-mode flag and the selected folder.
        /// </summary>
        public OnSelectedDestinationChanged DestinationChanged
        {
            get;
            set;
        }

        #endregion Members 

        #region Interfaces

        public IReadOnlyList<RecipeFolder> RecipeFolderList => DestinationManager.RecipeFolders;

        public IReadOnlyList<IDestinationProcessingSettings> RecipeList => DestinationManager.Destinations;

        public IReadOnlyList<IDestinationProcessingSettings> DefaultDestinations => DestinationManager.DefaultDestinations;

        /// <summary>
        /// Can be null; every reader in this class null-checks it.
        /// </summary>
        public IReadOnlyList<IDestinationProcessingSettings> ActiveRecipeList => DestinationDocumentManager.EnabledDestinations;

        public IDestinationProcessingSettings SelectedDestination => DestinationDocumentManager.SelectedDestination;

        public RecipeFolder SelectedFolder => DestinationDocumentManager.SelectedFolder;

        public bool ShowEnabledOnly => ShowEnabledOnlySetting.Value;
        
        /// <summary>
        /// Rules in order: a selected folder or a recipe inside a folder can always be removed,
        /// nothing selected cannot, and a root-level recipe can be removed only while the visible
        /// list holds more than one entry. Example: show-enabled mode with exactly one enabled
        /// recipe gives false.
        /// </summary>
        public bool CanRemoveSelectedItem
        {
            get
            {
                // A folder is selected -> can remove
                if (SelectedFolder != null)
                {
                    return true;
                }

                // Neither a folder nor an item is selected -> cannot remove
                if (SelectedDestination == null)
                {
                    return false;
                }

                // The current item is in a folder -> can remove
                if (SelectedDestination.Folder != null)
                {
                    return true;
                }

                if (ShowEnabledOnly)
                {
                    // With a null list the lifted comparison is false, so the result falls through
                    // to false.
                    if (ActiveRecipeList?.Count > 1)
                    {
                        return true;
                    }
                }

                if (!ShowEnabledOnly)
                {
                    if (RecipeList.Count > 1)
                    {
                        return true;
                    }
                }

               return false;
            }
        }

        #endregion Interfaces

        #region Constructor

        /// <summary>
        /// The managers must be assigned before subscribing, because the handlers read them; the
        /// provider, document manager and settings provider are dereferenced here and must not be
        /// null.
        /// </summary>
        public ExportRecipeEditor(
            IDestinationDocumentManager argDestinationDocumentManager, 
            IBriviVelDocument argDocument, 
            IDestinationProcessingSettingsProvider argDestManager, 
            ISettingsProvider<bool> argSettingsProvider)
        {
            DestinationManager = argDestManager;
            DestinationDocumentManager = argDestinationDocumentManager;

            DestinationManager.SelectionCollectionChanged += DestinationManager_SelectionCollectionChanged;
            DestinationManager.DestinationPropertyChanged += DestinationManager_DestinationPropertyChanged;
            DestinationManager.BeforeRenamingDestination += DestinationManager_BeforeRenamingDestination;
            DestinationManager.DestinationsReordered += DestinationManager_DestinationsReordered;

            DestinationDocumentManager.SelectedDestinationChanged += DestinationDocumentManager_OnSelectedDestinationChanged;

            ShowEnabledOnlySetting = argSettingsProvider;
            ShowEnabledOnlySetting.PropertyChanged += ShowEnabledOnlySetting_OnPropertyChanged;

            SetDocument(argDocument);
        }

        #endregion Constructor

        #region Interfaces

        /// <summary>
        /// Sets the BriviVel document this Export Recipe editor is modifying.
        /// </summary>
        /// <param name="argDocument">
        /// The BriviVel document the Export Recipe editor is modifying. If null,
        /// this object can only be used to view destination recipes. 
        /// </param>
        public void SetDocument(IBriviVelDocument argDocument)
        {
            // Uses the WPF weak event manager filtered to "OutputRecipes", so the document does
            // not keep this editor alive; removing from the previous document first prevents
            // duplicate notifications when the document is replaced or set again.
            if (m_document != null)
            {
                PropertyChangedEventManager.RemoveHandler(m_document, M_document_PropertyChanged, "OutputRecipes");
            }

            m_document = argDocument;

            if (m_document != null)
            {
                PropertyChangedEventManager.AddHandler(m_document, M_document_PropertyChanged, "OutputRecipes");
            }
        }

        /// <summary>
        /// Creates a root-level user destination with no template. An auto-created recipe is not
        /// enabled in the document and is selected only when nothing is selected, without edit
        /// mode; a user-created one is enabled, flagged for edit mode and selected.
        /// </summary>
        public void AddNewRecipe(bool argIsAutoCreated = false)
        {
            var newDestination = DestinationManager.CreateAndAddNewUserDestination(null);
            var id = new RecipeIdentifier(newDestination.Name, newDestination.Folder);

            if (argIsAutoCreated)
            {
                if (SelectedDestination == null && SelectedFolder == null)
                {
                    DestinationDocumentManager?.SetSelectedDestinationOrFolderByIdentifier(id);
                }

                return;
            }

            ActivateDestinationSetting(id);

            // The flag is set before the selection request because the selection-changed handler
            // reads and clears it; if no such event follows, it stays true until the next
            // selection change.
            m_setNewItemInEditMode = true;
            DestinationDocumentManager?.SetSelectedDestinationOrFolderByIdentifier(id);
        }

        public void AddNewRecipeToFolder(
            RecipeIdentifier argRecipeToCopyFrom, 
            string argToFolderName)
        {
            // Finds the source recipe by name and folder; a null identifier or no match yields
            // null, and the provider then creates a fresh recipe in the folder.
            IDestinationProcessingSettings recipeToCopyFrom = argRecipeToCopyFrom == null
                ? null : RecipeList
                    .Where(rec => rec.Name == argRecipeToCopyFrom?.RecipeName && 
                                 rec.Folder == argRecipeToCopyFrom.FolderName)
                    .FirstOrDefault();

            var newDestination = DestinationManager.CreateAndAddNewUserDestinationToFolder(recipeToCopyFrom, 
                argToFolderName);

            // A null result from the provider means nothing was created, so nothing is enabled or
            // selected.
            if (newDestination == null)
            {
                return;
            }

            var id = new RecipeIdentifier(newDestination.Name, newDestination.Folder);

            ActivateDestinationSetting(id);

            // Only fresh recipes open in edit mode; copies are selected without it.
            if (recipeToCopyFrom == null)
            {
                m_setNewItemInEditMode = true;
            }

            DestinationDocumentManager?.SetSelectedDestinationOrFolderByIdentifier(id);
        }

        public void AddNewFolder()
        {
            // Folders are not output recipes, so nothing is enabled; the identifier with a null
            // recipe name selects the folder itself.
            var newFolder = DestinationManager.CreateAndAddNewUserDestinationFolder();
            m_setNewItemInEditMode = true;
            DestinationDocumentManager?.SetSelectedDestinationOrFolderByIdentifier(
                new RecipeIdentifier(null, newFolder.Name));
        }

        /// <summary>
        /// The default recipe is never edited in place: it is copied into the named folder or
        /// duplicated through the provider, and the copy is enabled and selected. An empty name
        /// stops early, while a null name goes on to the lookup.
        /// </summary>
        public void AddDefaultRecipe(RecipeIdentifier argRecipe, 
            string argAddToFolderName = null)
        {
            if (argRecipe.RecipeName == string.Empty)
            {
                return;
            }

            IDestinationProcessingSettings defaultRecipe =
                DestinationManager.GetDefaultDestinationByIdentifier(argRecipe);

            if (defaultRecipe == null)
            {
                return;
            }

            if (argAddToFolderName != null)
            {
                defaultRecipe = DestinationManager.CreateAndAddNewUserDestinationToFolder(
                    defaultRecipe, argAddToFolderName);

                if (defaultRecipe == null)
                {
                    return;
                }
            }

            else
            {
                defaultRecipe = DestinationManager.DuplicateDestination(defaultRecipe);
            }
            
            ActivateDestinationSetting(new RecipeIdentifier(defaultRecipe.Name, defaultRecipe.Folder));
            // Selects by setting SelectedDestination directly rather than by identifier, and the
            // edit-mode flag is not set, so DestinationChanged receives false.
            SetNewDestinationSettingInManager(defaultRecipe);
        }

        /// <summary>
        /// The copy is enabled in the document and selected; whether the original is enabled is
        /// left unchanged.
        /// </summary>
        public void DuplicateSelectedRecipe()
        {
            if (SelectedDestination == null)
            {
                return;
            }

            var newDestination = DestinationManager.DuplicateDestination(SelectedDestination);
            ActivateDestinationSetting(new RecipeIdentifier(newDestination.Name, newDestination.Folder));

            SetNewDestinationSettingInManager(newDestination);
        }

        /// <summary>
        /// The copied folder is selected, but none of the recipes inside it are enabled in the
        /// document.
        /// </summary>
        public void DuplicateSelectedFolder()
        {
            if (SelectedFolder == null)
            {
                return;
            }

            RecipeFolder newFolder = DestinationManager.DuplicateFolder(SelectedFolder);
            SetSelectedDestinationOrFolder(new RecipeIdentifier(null, newFolder.Name));
        }

        /// <summary>
        /// A selected recipe takes priority over a selected folder. The callback, given the folder
        /// name, is asked only when the folder still contains recipes, and returning false cancels
        /// the deletion.
        /// </summary>
        public void DeleteSelectedItem(Func<string, bool> warningDialogConfirmDeleteFolder)
        {
            if (!CanRemoveSelectedItem)
            {
                return;
            }

            if (SelectedDestination != null)
            {
                DeleteSelectedRecipe();
            }
            else
            {
                if (SelectedFolder == null)
                {
                    return;
                }

                if (SelectedFolder.RecipeList.Any() 
                    && !warningDialogConfirmDeleteFolder(SelectedFolder.Name))
                {
                    return;
                }

                DeleteSelectedFolder();
            }
        }

        /// <summary>
        /// The selection is moved away before anything is removed so it never refers to a removed
        /// folder. With more than one folder the next one is chosen, or the previous one when the
        /// folder is last: of three folders, index 2 selects index 1 and index 0 selects index 1.
        /// Otherwise the first entry of RecipeList is selected with no folder, and with no recipes
        /// the selection is left as is.
        /// </summary>
        private void DeleteSelectedFolder()
        {
            RecipeFolder folderToRemove = SelectedFolder;

            if (folderToRemove == null)
            {
                return;
            }

            // Select another folder
            if (RecipeFolderList.Count > 1)
            {
                int selectedIndex = RecipeFolderList.IndexOf(SelectedFolder);

                var nextIndex = RecipeFolderList.Count - 1 == selectedIndex 
                    ? selectedIndex - 1 
                    : selectedIndex + 1;

                SetSelectedDestinationOrFolder(
                        new RecipeIdentifier(null, RecipeFolderList[nextIndex].Name));
            }
            else if (RecipeList.Count > 0)
            {
                SetSelectedDestinationOrFolder(
                    new RecipeIdentifier(RecipeList[0].Name, null));
            }


            // Iterates a copy, because removing destinations may change the folder's own recipe
            // list while it is being enumerated.
            foreach (var recipeToDelete in folderToRemove.RecipeList.ToList())
            {
                // Each recipe is disabled under its folder-qualified identifier before removal;
                // the folder itself is removed only after it has been emptied.
                DeactivateDestinationSetting(
                    new RecipeIdentifier(recipeToDelete.Name, folderToRemove.Name));

                DestinationManager.RemoveDestination(recipeToDelete);
            }

            DestinationManager.RemoveFolder(folderToRemove);
        }

        /// <summary>
        /// Chooses the next selection before disabling and removing the recipe. In show-enabled
        /// mode the neighbour in the enabled list is used, or the first enabled recipe if the
        /// removed one is not enabled; a null enabled list returns before anything is removed.
        /// </summary>
        private void DeleteSelectedRecipe()
        {
            int indexToSet = -1;
            IDestinationProcessingSettings recipeToRemove = SelectedDestination;

            if (recipeToRemove == null)
            {
                return;
            }

            // Select another recipe
            if (ShowEnabledOnly)
            {
                List<IDestinationProcessingSettings> visibleList = ActiveRecipeList?.ToList();
                
                if (visibleList == null)
                {
                    return;
                }

                var currentIndex = visibleList.IndexOf(recipeToRemove);

                if (currentIndex == -1)
                {
                    var newSelectedDestination = visibleList.FirstOrDefault();

                    if (newSelectedDestination != null)
                    {
                        var id = new RecipeIdentifier(
                            newSelectedDestination.Name, 
                            newSelectedDestination.Folder);

                        SetSelectedDestinationOrFolder(id);
                    }
                }
                else
                {
                    // Example with three enabled recipes: removing index 2 selects index 1, and
                    // removing index 0 selects index 1. A single entry gives -1, and the selection
                    // is left unchanged.
                    indexToSet = visibleList.Count - 1 == currentIndex 
                        ? currentIndex - 1 
                        : currentIndex + 1;

                    if (indexToSet != -1)
                    {
                        SetSelectedDestinationOrFolder(
                            new RecipeIdentifier(
                                visibleList[indexToSet].Name, 
                                visibleList[indexToSet].Folder));
                    }
                }
            }
            else
            {
                // In all-recipes mode a recipe inside a folder moves the selection to a neighbour
                // within that folder. Otherwise the identifier (null, folder) is used: for a root
                // recipe both names are null, so SetSelectedDestinationOrFolder ignores it and the
                // selection stays put.
                bool foundDestination = false;

                if (recipeToRemove.Folder != null)
                {
                    foreach (var folder in RecipeFolderList)
                    {
                        if (folder.Name == recipeToRemove.Folder)
                        {
                            foundDestination = SelectNextRecipeInList(folder.RecipeList.ToList());
                            break;
                        }
                    }
                }

                if (!foundDestination)
                {
                    SetSelectedDestinationOrFolder(new RecipeIdentifier(null, recipeToRemove.Folder));
                }
            }

            // Disabled in the document before the provider removes it, using the identifier
            // captured before the selection moved.
            DeactivateDestinationSetting(
                    new RecipeIdentifier(recipeToRemove.Name, recipeToRemove.Folder));

            DestinationManager.RemoveDestination(recipeToRemove);
        }
        
        /// <summary>
        /// Returns true only when it has requested a new selection. SelectedDestination is still
        /// the recipe about to be removed when this runs. Example: in [A, B], A selected gives B
        /// and B selected gives A; in [A] the next index is -1, so the method returns false.
        /// </summary>
        private bool SelectNextRecipeInList(List<IDestinationProcessingSettings> recipesList, bool handleIfLastInList = false)
        {
            int nextIndex;

            int currentIndex = (SelectedDestination != null) ? recipesList.IndexOf(SelectedDestination) : -1;

            // When the current selection is not in the list, the first entry is used instead, and
            // an empty list returns false.
            if (currentIndex == -1)
            {
                IDestinationProcessingSettings firstInList = recipesList.FirstOrDefault();

                if (firstInList == null)
                {
                    return false;
                }

                SetSelectedDestinationOrFolder(new RecipeIdentifier(firstInList.Name, firstInList.Folder));
                return true;
            }
            
            nextIndex = recipesList.Count - 1 == currentIndex ? currentIndex - 1 : currentIndex + 1;

            if (nextIndex == -1)
            {
                return false;
            }

            IDestinationProcessingSettings nextRecipe = recipesList[nextIndex];

            if (nextRecipe != null)
            {
                SetSelectedDestinationOrFolder(
                    new RecipeIdentifier(nextRecipe.Name, nextRecipe.Folder));

                return true;
            }

            return false;

        }

        /// <summary>
        /// Matches by name and folder rather than by reference, so a renamed or moved recipe no
        /// longer matches its old entry.
        /// </summary>
        public bool IsRecipeActive(RecipeIdentifier argRecipe)
        {
            if (ActiveRecipeList == null)
            {
                return false;
            }
            return ActiveRecipeList.Any(item => item.Name == argRecipe.RecipeName 
            && item.Folder == argRecipe.FolderName);
        }

        /// <summary>
        /// A recipe unknown to the provider is never visible; otherwise everything is visible
        /// unless show-enabled-only is on, in which case only enabled recipes are.
        /// </summary>
        public bool IsRecipeVisible(RecipeIdentifier argRecipe)
        {
            if (DestinationManager.GetDestinationByIdentifier(argRecipe) == null)
            {
                return false;
            }

            if (!ShowEnabledOnly)
            {
                return true;
            }

            return IsRecipeActive(argRecipe);
        }

        /// <summary>
        /// A null document skips the call through the null-conditional; a non-null document that
        /// does not implement IOutputRecipeProvider makes the cast throw InvalidCastException.
        /// </summary>
        public void ActivateDestinationSetting(RecipeIdentifier argDestination)
        {
            ((IOutputRecipeProvider)m_document)?.AddOutputRecipe(argDestination);
        }

        public void DeactivateDestinationSetting(RecipeIdentifier argDestination)
        {
            ((IOutputRecipeProvider)m_document)?.RemoveOutputRecipe(argDestination);
        }

        /// <summary>
        /// An identifier with neither a recipe name nor a folder name is ignored;
        /// DeleteSelectedRecipe relies on this for root-level recipes.
        /// </summary>
        public void SetSelectedDestinationOrFolder(RecipeIdentifier argRecipe)
        {
            if ((argRecipe.RecipeName.IsNullOrEmpty() && argRecipe.FolderName.IsNullOrEmpty()) ||
                 DestinationManager == null)
            {
                return;
            }

            DestinationDocumentManager?.SetSelectedDestinationOrFolderByIdentifier(argRecipe);
        }

        /// <summary>
        /// Rejects an empty name or an unchanged name. After a successful rename, the recipes in
        /// the folder are disabled under the old folder name, which is captured beforehand because
        /// the document's identifiers still use it.
        /// </summary>
        public bool RenameSelectedFolder(string argNewName)
        {
            if (SelectedFolder == null || argNewName == string.Empty || argNewName == SelectedFolder.Name)
            {
                return false;
            }

            string previousName = SelectedFolder.Name;

            if (!DestinationManager.RenameFolder(SelectedFolder, argNewName))
            {
                return false;
            }

            // Deactivate all recipes in folder
            foreach (IDestinationProcessingSettings item in SelectedFolder.RecipeList)
            {
                DeactivateDestinationSetting(new RecipeIdentifier(item.Name, previousName));
            }

            return true;
        }

        /// <summary>
        /// The provider raises BeforeRenamingDestination, whose handler enables the new identifier
        /// if the old one was enabled; disabling the old identifier afterwards completes the
        /// transfer, so enablement carries over the rename.
        /// </summary>
        public bool RenameSelectedDestination(string argNewName, bool argUpdateSelection)
        {
            if (SelectedDestination == null || argNewName == string.Empty || argNewName == SelectedDestination.Name)
            {
                return false;
            }

            string previousName = SelectedDestination.Name;

            if (!DestinationManager.RenameDestination(SelectedDestination, argNewName))
            {
                return false;
            }

            // Reselects the renamed recipe by looking it up under its new name and current folder.
            if (argUpdateSelection)
            {
                // Update selection to new setting
                SetNewDestinationSettingInManager(
                    DestinationManager.GetDestinationByIdentifier(
                        new RecipeIdentifier(argNewName, SelectedDestination.Folder)));
            }

            DeactivateDestinationSetting(new RecipeIdentifier(previousName, SelectedDestination.Folder));

            return true;
        }

        /// <summary>
        /// A recipe inside a folder is first moved to the root and disabled under its old
        /// identifier; if that move fails, nothing else happens. A root recipe is only reordered
        /// and keeps its enabled state.
        /// </summary>
        public void MoveSelectedDestination(int argNewIndex)
        {
            if (SelectedDestination == null)
            {
                return;
            }

            if (SelectedDestination.Folder != null)
            {
                var identifierToDeactivate = new RecipeIdentifier(
                    SelectedDestination.Name, SelectedDestination.Folder);

                // Try to move to root and deactivate if successful
                if (!DestinationManager.MoveRecipeFromFolderToRoot(SelectedDestination))
                {
                    return;
                }

                DeactivateDestinationSetting(identifierToDeactivate);
            }

            DestinationManager.MoveDestinationToIndex(SelectedDestination, argNewIndex);
        }

        /// <summary>
        /// Reordering a folder does not touch the document's enabled recipes.
        /// </summary>
        public void MoveSelectedFolder(int demandedIndex)
        {
            if (SelectedFolder == null)
            {
                return;
            }

            DestinationManager.MoveFolderToIndex(SelectedFolder, demandedIndex);
        }

        /// <summary>
        /// The old identifier is captured before the move; the recipe is disabled only if the move
        /// succeeded and the folder changed, so reordering within the same folder keeps it enabled.
        /// </summary>
        public bool MoveSelectedRecipeToFolder(string argTargetFolderName, int argTargetIndex)
        {
            if (SelectedDestination == null)
            {
                return false;
            }

            var identifierToDeactivate = new RecipeIdentifier(SelectedDestination.Name, SelectedDestination.Folder);

            bool success = DestinationManager.MoveRecipeToFolder(SelectedDestination, argTargetFolderName, 
                argTargetIndex);

            if (success && identifierToDeactivate.FolderName != argTargetFolderName)
            {
                DeactivateDestinationSetting(identifierToDeactivate);
            }

            return success;
        }

        #endregion Interfaces

        #region Implementation
        /// <summary>
        /// Does nothing when there is no document manager.
        /// </summary>
        private void SetNewDestinationSettingInManager(IDestinationProcessingSettings argDestinationSetting)
        {
            if (DestinationDocumentManager == null)
            {
                return;
            }

            DestinationDocumentManager.SelectedDestination = argDestinationSetting;
        }

        #endregion Implementation

        #region Events

        /// <summary>
        /// A change to the document's output recipes changes the enabled list, and with it the
        /// removal rule that counts enabled recipes.
        /// </summary>
        private void M_document_PropertyChanged(object argSender, PropertyChangedEventArgs argArgs)
        {
            OnPropertyChanged(ActiveRecipeProperty);
            OnPropertyChanged(CanRemoveRecipeProperty);
        }

        /// <summary>
        /// The removal rule counts a different list depending on this setting, so CanRemove is
        /// raised with it.
        /// </summary>
        private void ShowEnabledOnlySetting_OnPropertyChanged(object argSender, PropertyChangedEventArgs argArgs)
        {
            OnPropertyChanged(ShowOnlyEnabledProperty);
            OnPropertyChanged(CanRemoveRecipeProperty);
        }

        /// <summary>
        /// Forwards the selection together with the edit-mode flag, then clears the flag so that
        /// only the first selection after a create opens in edit mode.
        /// </summary>
        private void DestinationDocumentManager_OnSelectedDestinationChanged(object argSender,
            SelectedDestinationChangedArgs argArgs)
        {
            DestinationChanged?.Invoke(argArgs.SelectedDestination, m_setNewItemInEditMode, argArgs.SelectedFolder);
            m_setNewItemInEditMode = false;
            OnPropertyChanged(CanRemoveRecipeProperty);
        }

        #region Destination Manager

        private void DestinationManager_SelectionCollectionChanged(object argSender, EventArgs argArgs)
        {
            OnPropertyChanged(RecipeCollectionProperty);
            OnPropertyChanged(CanRemoveRecipeProperty);
        }

        /// <summary>
        /// Only renames affect how the collection displays; other destination property changes are
        /// not relayed.
        /// </summary>
        private void DestinationManager_DestinationPropertyChanged(object argSender, DestinationPropertyChangedEventArgs argArgs)
        {
            if (argArgs.PropertyName == "Name")
            {
                OnPropertyChanged(RecipeCollectionProperty);
            }
        }

        /// <summary>
        /// Runs before the provider applies the rename, while the old identifier still matches the
        /// enabled list; RenameSelectedDestination later disables the old identifier.
        /// </summary>
        private void DestinationManager_BeforeRenamingDestination(object argSender, BeforeRenamingDestinationEventArgs argArgs)
        {
            // Update document
            if (IsRecipeActive(new RecipeIdentifier(argArgs.Destination.Name, argArgs.Destination.Folder)))
            {
                ActivateDestinationSetting(new RecipeIdentifier(
                    argArgs.NewDestinationIdentifier.RecipeName, 
                    argArgs.NewDestinationIdentifier.FolderName));
            }

        }

        private void DestinationManager_DestinationsReordered(object argSender, EventArgs argE)
        {
            OnPropertyChanged(RecipeCollectionProperty);
        }

        #endregion Destination Manager

        #endregion Events

        #region Notify property changed

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }

        #endregion Notify property changed

        /// <summary>
        /// SetDocument(null) removes the weak document handler before the provider, setting and
        /// document-manager subscriptions are removed.
        /// </summary>
        public void Dispose()
        {
            SetDocument(null);

            DestinationManager.SelectionCollectionChanged -= DestinationManager_SelectionCollectionChanged;
            DestinationManager.BeforeRenamingDestination -= DestinationManager_BeforeRenamingDestination;
            DestinationManager.DestinationPropertyChanged -= DestinationManager_DestinationPropertyChanged;
            DestinationManager.DestinationsReordered -= DestinationManager_DestinationsReordered;

            ShowEnabledOnlySetting.PropertyChanged -= ShowEnabledOnlySetting_OnPropertyChanged;

            if (DestinationDocumentManager != null)
            {
                DestinationDocumentManager.SelectedDestinationChanged -= DestinationDocumentManager_OnSelectedDestinationChanged;
            }
        }
    }
}
