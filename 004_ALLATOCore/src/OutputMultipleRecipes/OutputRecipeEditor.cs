/*
 * Lets a UI add, duplicate, delete, rename, reorder and select output recipes by combining a
 * shared destination settings provider with a per-document destination manager. A recipe is
 * switched on or off by name on the current document, cast to IOutputRecipeProvider, while
 * selection is written to the document manager. Events from the provider, the document manager,
 * the show-enabled-only setting and the document's "OutputRecipes" property become PropertyChanged
 * notifications or the DestinationChanged callback. Adding, deleting or renaming needs a document
 * set through SetDocument, and Dispose detaches every handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Interfaces;
using ALLATO.Core.IO;
using ALLATO.Core.JobProcessing;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Recipes;
using ALLATO.Framework;
using ALLATO.ModelEntities.FeatureSpecific;
using GARTARO.Foundation;
using GARTARO.Foundation.ImageProcessing;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.OutputMultipleRecipes
{
	public sealed class OutputRecipeEditor : IOutputRecipeEditor, IRecipeCollection, INotifyPropertyChanged, IDisposable
	{
		[NotNull]
		private ISettingsProvider<bool> ShowEnabledOnlySetting { get; }

		public IDestinationDocumentManager DestinationDocumentManager { get; }
		public IDestinationProcessingSettingsProvider DestinationManager { get; }

		public OnSelectedDestinationChanged DestinationChanged { get; set; }

		public IReadOnlyList<IDestinationProcessingSettings> RecipeList => DestinationManager.Destinations;
		public IReadOnlyList<IDestinationProcessingSettings> DefaultDestinations => DestinationManager.DefaultDestinations;
		public IReadOnlyList<IDestinationProcessingSettings> ActiveRecipeList => DestinationDocumentManager?.EnabledDestinations;

		public IDestinationProcessingSettings SelectedDestination => DestinationDocumentManager?.SelectedDestination;

		public bool ShowEnabledOnly => ShowEnabledOnlySetting.Value;

		/// <summary>
		/// Removal needs a selection and at least two recipes in the list currently shown, so the
		/// last visible recipe can never be deleted. For example, with ShowEnabledOnly on and one
		/// enabled recipe this returns false even if RecipeList holds five. A null ActiveRecipeList
		/// makes the lifted comparison false, and the final line is then false as well.
		/// </summary>
		public bool CanRemoveRecipe
		{
			get
			{
				if (SelectedDestination == null)
				{
					return false;
				}

				if (ShowEnabledOnly && ActiveRecipeList?.Count > 1)
				{
					return true;
				}

				return !ShowEnabledOnly && RecipeList.Count > 1;
			}
		}

		/// <summary>
		/// Set by AddNewRecipe before it selects the new recipe. The next selection-changed event
		/// passes it to DestinationChanged and clears it, so only a freshly created recipe is
		/// reported for edit mode.
		/// </summary>
		private bool m_setNewItemInEditMode;
		private IBriviVelDocument m_document;

		/// <summary>
		/// Names raised through PropertyChanged by the event handlers below.
		/// </summary>
		public static readonly string ActiveRecipeProperty = "ActiveRecipe";
		public static readonly string RecipeCollectionProperty = "RecipeCollection";
		public static readonly string ShowOnlyEnabledProperty = "ShowEnabledOnly";
		public static readonly string CanRemoveRecipeProperty = "CanRemove";

		public OutputRecipeEditor(IDestinationDocumentManager argDestinationDocumentManager, IBriviVelDocument argDocument, IDestinationProcessingSettingsProvider argDestManager, ISettingsProvider<bool> argSettingsProvider)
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

		/// <summary>
		/// Uses the weak PropertyChangedEventManager, filtered to "OutputRecipes". The old
		/// document's handler is removed first, so a replaced document stops raising notifications
		/// here. Passing null only detaches. A non-null document must implement
		/// INotifyPropertyChanged or the cast throws.
		/// </summary>
		public void SetDocument(IBriviVelDocument argDocument)
		{
			if (m_document != null)
			{
				PropertyChangedEventManager.RemoveHandler((INotifyPropertyChanged)m_document, M_document_PropertyChanged, "OutputRecipes");
			}

			m_document = argDocument;

			if (m_document != null)
			{
				PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)m_document, M_document_PropertyChanged, "OutputRecipes");
			}
		}

		/// <summary>
		/// The recipe is activated on the document before it is selected. The edit flag is set just
		/// before selection so the selection-changed handler can pass it on.
		/// </summary>
		public void AddNewRecipe()
		{
			var defaultSetting = DestinationManager.CreateNewDestination(null);

			ActivateDestinationSetting(defaultSetting.Name);

			m_setNewItemInEditMode = true;

			SetNewDestinationSettingInManager(defaultSetting);
		}

		/// <summary>
		/// An empty name, or a name with no matching default, does nothing. The default itself is
		/// never added; a duplicate of it is activated and selected.
		/// </summary>
		public void AddDefaultRecipe(String argName)
		{
			if (argName == String.Empty)
			{
				return;
			}

			var destinationSetting = DestinationManager.GetDefaultDestinationByName(argName);

			if (destinationSetting == null)
			{
				return;
			}

			destinationSetting = DestinationManager.DuplicateDestination(destinationSetting);

			ActivateDestinationSetting(destinationSetting.Name);

			SetNewDestinationSettingInManager(destinationSetting);
		}

		public void DuplicateSelectedRecipe()
		{
			if (SelectedDestination == null)
			{
				return;
			}

			// The copy comes from the provider, so its name is whatever the provider assigns, and
			// that name is what gets activated.
			var reclone = DestinationManager.DuplicateDestination(SelectedDestination);
			ActivateDestinationSetting(reclone.Name);

			SetNewDestinationSettingInManager(reclone);
		}

		public void DeleteSelectedRecipe()
		{
			// CanRemoveRecipe guarantees at least two items in the shown list, which keeps the
			// neighbour index below in range.
			if (!CanRemoveRecipe)
			{
				return;
			}

			int index = -1;
			var delSetting = SelectedDestination;
			if (delSetting == null)
			{
				return;
			}

			// The selection moves to a neighbour in the visible list before the recipe is removed.
			// If the selection isn't in that list, the first item is selected instead.
			if (ShowEnabledOnly)
			{
				var citems = ActiveRecipeList?.ToList();

				if (citems == null)
				{
					return;
				}

				var deleteIndex = citems.IndexOf(SelectedDestination);
				if (deleteIndex == -1)
				{
					SetSelectedDestination(citems.FirstOrDefault()?.Name);
				}
				else
				{
					// The next item is chosen, or the previous one when the deleted item is last.
					// With 3 items, deleting index 2 selects 1, and deleting index 0 selects 1.
					index = (citems.Count - 1) == deleteIndex ? deleteIndex - 1 : deleteIndex + 1;
					SetSelectedDestination(citems[index].Name);
				}
			}
			else
			{
				var items = RecipeList.ToList();
				var deleteIndex = items.IndexOf(SelectedDestination);
				if (deleteIndex == -1)
				{
					SetSelectedDestination(items.FirstOrDefault()?.Name);
				}
				else
				{
					index = (items.Count - 1) == deleteIndex ? deleteIndex - 1 : deleteIndex + 1;
					SetSelectedDestination(items[index].Name);
				}
			}

			// Deactivation uses the name captured earlier, before the provider drops the recipe.
			DeactivateDestinationSetting(delSetting.Name);
			DestinationManager.RemoveDestination(delSetting);
		}

		/// <summary>
		/// Matches by name against the document's enabled destinations. Returns false when there is
		/// no document manager or its list is null.
		/// </summary>
		public bool IsRecipeActive(string argRecipeName)
		{
			if (ActiveRecipeList == null)
			{
				return false;
			}

			return ActiveRecipeList.Where(item => item.Name == argRecipeName).Count() > 0;
		}

		/// <summary>
		/// A name the provider doesn't know is never visible. A known name is visible unless the
		/// enabled-only filter is on and the recipe isn't enabled.
		/// </summary>
		public bool IsRecipeVisible(string argRecipeName)
		{
			if (DestinationManager.GetDestinationByName(argRecipeName) == null)
			{
				return false;
			}

			if (!ShowEnabledOnly)
			{
				return true;
			}

			return IsRecipeActive(argRecipeName);
		}

		#region private methods & events

		/// <summary>
		/// Adds the name to the document's output recipes. Throws if no document is set, because
		/// the cast null is then dereferenced.
		/// </summary>
		public void ActivateDestinationSetting(string argDestinationSettingName)
		{
            ((IOutputRecipeProvider)this.m_document).AddOutputRecipe(argDestinationSettingName);
		}

		public void DeactivateDestinationSetting(string argDestinationSettingName)
		{
            ((IOutputRecipeProvider)this.m_document).RemoveOutputRecipe(argDestinationSettingName);
		}

		/// <summary>
		/// An empty name is ignored. If the lookup returns null, SetNewDestinationSettingInManager
		/// ignores it and the selection stays as it was.
		/// </summary>
		public void SetSelectedDestination(String argNewDestination)
		{
			if (argNewDestination == String.Empty || DestinationManager == null)
			{
				return;
			}

			SetNewDestinationSettingInManager(DestinationManager.GetDestinationByName(argNewDestination));
		}

		/// <summary>
		/// Returns false for no selection, an empty or unchanged name, or a rename the provider
		/// refuses. For an active recipe, BeforeRenamingDestination activates the new name during
		/// the rename, and the old name is deactivated afterwards, so the recipe stays active. The
		/// old name is saved first because SelectedDestination.Name changes with the rename.
		/// </summary>
		public bool RenameSelectedDestination(String argNewName, bool argUpdateSelection)
		{
			if (SelectedDestination == null || argNewName == String.Empty || argNewName == SelectedDestination.Name)
			{
				return false;
			}

			var oldDestinationSettingName = SelectedDestination.Name;

			if (!DestinationManager.RenameDestination(SelectedDestination, argNewName))
			{
				return false;
			}

			if (argUpdateSelection)
			{
				SetNewDestinationSettingInManager(DestinationManager.GetDestinationByName(argNewName));
			}

			DeactivateDestinationSetting(oldDestinationSettingName);

			return true;
		}

		public void MoveSelectedDestination(Int32 argNewIndex)
		{
			if (SelectedDestination == null)
			{
				return;
			}

			// How the index is read and range-checked is left to the provider.
			DestinationManager.MoveDestinationToIndex(SelectedDestination, argNewIndex);
		}

		/// <summary>
		/// A null setting or a missing document manager leaves the selection untouched.
		/// </summary>
		private void SetNewDestinationSettingInManager([CanBeNull] IDestinationProcessingSettings argDestinationSetting)
		{
			if (argDestinationSetting != null && DestinationDocumentManager != null)
			{
				DestinationDocumentManager.SelectedDestination = argDestinationSetting;
			}
		}

		/// <summary>
		/// A change to the document's output recipes changes the enabled set, so both the active
		/// list and the removal state are refreshed.
		/// </summary>
		private void M_document_PropertyChanged(object argSender, PropertyChangedEventArgs argArgs)
		{
			OnPropertyChanged(ActiveRecipeProperty);
			OnPropertyChanged(CanRemoveRecipeProperty);
		}

		private void ShowEnabledOnlySetting_OnPropertyChanged(object argSender, PropertyChangedEventArgs argArgs)
		{
			OnPropertyChanged(ShowOnlyEnabledProperty);
			OnPropertyChanged(CanRemoveRecipeProperty);
		}

		private void DestinationDocumentManager_OnSelectedDestinationChanged(object argSender, SelectedDestinationChangedArgs argArgs)
		{
			// Any selection change, including one not made by this class, consumes the edit flag.
			DestinationChanged?.Invoke(argArgs.SelectedDestination, m_setNewItemInEditMode);

			m_setNewItemInEditMode = false;
		}

		private void DestinationManager_SelectionCollectionChanged(object argSender, EventArgs argArgs)
		{
			OnPropertyChanged(RecipeCollectionProperty);
			OnPropertyChanged(CanRemoveRecipeProperty);
		}

		private void DestinationManager_DestinationPropertyChanged(object argSender, DestinationPropertyChangedEventArgs argArgs)
		{
			// Only renames alter the visible collection; other property changes are ignored here.
			if (argArgs.PropertyName == "Name")
			{
				OnPropertyChanged(RecipeCollectionProperty);
			}
		}

		private void DestinationManager_BeforeRenamingDestination(object argSender, BeforeRenamingDestinationEventArgs argArgs)
		{
			// Keeps an active recipe active by adding its new name before the rename takes effect.
			if (IsRecipeActive(argArgs.Destination.Name))
			{
				ActivateDestinationSetting(argArgs.NewDestinationName);
			}
		}

		private void DestinationManager_DestinationsReordered(object sender, EventArgs e)
		{
			OnPropertyChanged(RecipeCollectionProperty);
		}

		#endregion

		#region propertychanged

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]

		private void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
		}

		#region dispose/destructor

		public void Dispose()
		{
			// Detaches the document first, then removes each handler the constructor attached.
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

		#endregion

		#endregion

		/// <summary>
		/// The second argument is true only for the first selection change after AddNewRecipe.
		/// </summary>
		public delegate void OnSelectedDestinationChanged(IDestinationProcessingSettings argSettings, bool argActivateEditMode);
	}
}
