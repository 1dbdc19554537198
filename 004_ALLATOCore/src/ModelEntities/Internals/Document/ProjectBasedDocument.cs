/*
 * A document whose collections and settings live in a root project built by a subclass, with an
 * optional active project that takes over a fixed set of settings. The routed settings are read
 * and written on the active project. The four location providers fall back to the root when the
 * active project has none. Collection operations always go to the root. Change events from both
 * projects are raised again on the document. Root events are hidden when the active project
 * shadows that property. The constructor calls PreRootCreateInitialization and then
 * CreateRootProject, which subclasses supply.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Framework.Collections;
using ALLATO.ImageCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.ModelEntities.Internals.Document;

internal abstract class ProjectBasedDocument<T> : BriviVelDocument where T : ProjectCollectionBase
{
	/// <summary>
	/// Document property names whose values follow the active project. They are matched to event
	/// names by exact string comparison, so each entry must equal the property's name.
	/// </summary>
	private static readonly string[] mActiveProjectRoutedProperties = new string[14]
	{
		"CaptureLocationProvider", "OutputLocationProvider", "SelectsLocationProvider", "TrashLocationProvider", "OutputRecipes", "CaptureNamingCounter", "CaptureNamingName", "CaptureNamingFormat", "CaptureNamingTokenBasedFormat", "CaptureDestinationCollectionOption",
		"OutputDestinationCollectionOption", "ImportNamingCounter", "ImportNamingCounterIncrement", "CaptureNamingCounterIncrement"
	};

	private readonly T mRootProject;

	/// <summary>
	/// Null means the root project is active; the root itself is never stored here.
	/// </summary>
	private IProjectCollection mActiveProject;

	protected T RootProject => mRootProject;

	private static string[] ActiveProjectRoutedProperties => mActiveProjectRoutedProperties;

	protected IProjectCollection ActiveProject
	{
		get
		{
			// Never null once the root has been created.
			return mActiveProject ?? RootProject;
		}
		private set
		{
			// Assigning the root stores null. This keeps the root from gaining a second handler,
			// since it is already hooked to OnRootProjectPropertyChanged.
			if (ReferenceEquals(value, RootProject))
			{
				value = null;
			}
			// Setting the same project again raises no notifications.
			if (ReferenceEquals(mActiveProject, value))
			{
				return;
			}
			if (mActiveProject != null)
			{
				((INotifyPropertyChanged)mActiveProject).PropertyChanged -= OnActiveProjectPropertyChanged;
			}
			mActiveProject = value;
			if (mActiveProject != null)
			{
				((INotifyPropertyChanged)mActiveProject).PropertyChanged += OnActiveProjectPropertyChanged;
			}
			// Every routed property may now resolve to a different project, so all fourteen are
			// announced.
			string[] array = ActiveProjectRoutedProperties;
			foreach (string argPropertyName in array)
			{
				OnPropertyChanged(argPropertyName, true);
			}
		}
	}

	protected abstract T CreateRootProject();

	protected ProjectBasedDocument(string argName, ALLATO.FileSystem.IFileSystem argFileSystem, IImageFileSystemOperationsProvider argOperationsProvider, IAppSettingsProvider argAppSettingsProvider, ALLATO.Core.Messaging.IMessageBusRegistry argMessageBusRegistry, IImageMetadataHandler argMetadataHandler, AuthorInfo argAuthor, CreateVariantParameters argCreateVariantParameters, IProgressUpdate argTrashingActivity, Func<IBriviVelDocument, ISyncCoreDocumentManager> argSyncCoreDocumentManagerFactory)
		: base(argName, argFileSystem, argOperationsProvider, argAppSettingsProvider, argMessageBusRegistry, argMetadataHandler, argAuthor, argCreateVariantParameters, argTrashingActivity, argSyncCoreDocumentManagerFactory)
	{
		// This runs before the derived constructor body, so it can only prepare state that
		// CreateRootProject needs without relying on the subclass's own constructor.
		PreRootCreateInitialization();
		mRootProject = CreateRootProject();
		mRootProject.PropertyChanged += OnRootProjectPropertyChanged;
	}

	private void OnRootProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// A root change is forwarded only when the document's value actually comes from the root.
		if (!IsPropertyOverwritten(ActiveProject, RootProject, e.PropertyName))
		{
			OnPropertyChanged(e, true);
		}
	}

	private void OnActiveProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Only routed properties from the active project are forwarded; its other changes are
		// ignored.
		if (Array.Exists(ActiveProjectRoutedProperties, (string x) => x == e.PropertyName))
		{
			OnPropertyChanged(e.PropertyName, true);
		}
	}

	/// <summary>
	/// Decides whether the active project, rather than the root, supplies the document's value for
	/// propertyName.
	/// </summary>
	private static bool IsPropertyOverwritten(IProjectCollection activeProject, T rootProject, string propertyName)
	{
		// With the root active, the root always supplies the value.
		if (ReferenceEquals(activeProject, rootProject) || activeProject == null)
		{
			return false;
		}
		// Properties that are not routed always come from the root.
		if (!Array.Exists(ActiveProjectRoutedProperties, (string x) => x == propertyName))
		{
			return false;
		}
		switch (propertyName)
		{
		// A location provider is overwritten only when the active project sets one. For example,
		// if the active project's CaptureLocationProvider is null, the getter falls back to the
		// root, so the root's change must go through.
		case "CaptureLocationProvider":
			return ((IStandardLocationsProvider)activeProject).CaptureLocationProvider != null;
		case "OutputLocationProvider":
			return ((IStandardLocationsProvider)activeProject).OutputLocationProvider != null;
		case "SelectsLocationProvider":
			return ((IStandardLocationsProvider)activeProject).SelectsLocationProvider != null;
		case "TrashLocationProvider":
			return ((IStandardLocationsProvider)activeProject).TrashLocationProvider != null;
		// The other routed properties (recipes, naming, counters, destination options) are
		// delegated straight to the active project, so root changes to them never show.
		default:
			return true;
		}
	}

	protected virtual void PreRootCreateInitialization()
	{
	}

	protected override void OnUndoManagerChanged()
	{
		// RootProject is null until the constructor has called CreateRootProject; this guards any
		// call made before that.
		if (RootProject != null)
		{
			RootProject.UndoManager = base.UndoManager;
		}
		base.OnUndoManagerChanged();
	}

	/// <summary>
	/// A collection belongs to this document if the root project holds it.
	/// </summary>
	protected override bool IsKnownCollection(ALLATO.Core.ModelEntities.ICollection argCollection)
	{
		if (RootProject != null)
		{
			return RootProject.HasCollection(argCollection, false);
		}
		return false;
	}

	public override IEditablePathProvider TrashLocationProvider
	{
		get
		{
			// Falls back to the root when the active project has no provider, matching the check
			// in IsPropertyOverwritten.
			IStandardLocationsProvider activeProject = ActiveProject;
			return activeProject.TrashLocationProvider ?? RootProject.TrashLocationProvider;
		}
	}

	public override IEditablePathProvider SelectsLocationProvider
	{
		get
		{
			IStandardLocationsProvider activeProject = ActiveProject;
			return activeProject.SelectsLocationProvider ?? RootProject.SelectsLocationProvider;
		}
	}

	public override IEditablePathProvider OutputLocationProvider
	{
		get
		{
			IStandardLocationsProvider activeProject = ActiveProject;
			return activeProject.OutputLocationProvider ?? RootProject.OutputLocationProvider;
		}
	}

	public override IEditablePathProvider CaptureLocationProvider
	{
		get
		{
			IStandardLocationsProvider activeProject = ActiveProject;
			return activeProject.CaptureLocationProvider ?? RootProject.CaptureLocationProvider;
		}
	}

	public override bool SetStandardLocation(IPathProvider argNewLocation, StandardLocationType argLocation)
	{
		// Unlike the location properties, setting and getting by type go to the active project
		// with no fallback to the root.
		return ActiveProject.SetStandardLocation(argNewLocation, argLocation);
	}

	public override IEditablePathProvider GetStandardLocation(StandardLocationType argLocation)
	{
		return ActiveProject.GetStandardLocation(argLocation);
	}

	/// <summary>
	/// Recipes and their dirty flag belong to whichever project is active.
	/// </summary>
	public override IReadOnlyList<RecipeIdentifier> OutputRecipes => ActiveProject.OutputRecipes;

	public override bool IsOutputRecipesDirty
	{
		get
		{
			return ActiveProject.IsOutputRecipesDirty;
		}
		set
		{
			ActiveProject.IsOutputRecipesDirty = value;
		}
	}

	public override void ResetOutputRecipes(IEnumerable<RecipeIdentifier> argRecipes)
	{
		ActiveProject.ResetOutputRecipes(argRecipes);
	}

	public override void RemoveOutputRecipe(RecipeIdentifier argRecipe)
	{
		ActiveProject.RemoveOutputRecipe(argRecipe);
	}

	public override void AddOutputRecipe(RecipeIdentifier argRecipe)
	{
		ActiveProject.AddOutputRecipe(argRecipe);
	}

	/// <summary>
	/// The naming counters, names, formats and destination options below are read and written on
	/// the active project, which is the root when none is set.
	/// </summary>
	public override int CaptureNamingCounter
	{
		get
		{
			return ActiveProject.CaptureNamingCounter;
		}
		set
		{
			ActiveProject.CaptureNamingCounter = value;
		}
	}

	public override string CaptureNamingName
	{
		get
		{
			return ActiveProject.CaptureNamingName;
		}
		set
		{
			ActiveProject.CaptureNamingName = value;
		}
	}

	public override string CaptureNamingFormat
	{
		get
		{
			return ActiveProject.CaptureNamingFormat;
		}
		set
		{
			ActiveProject.CaptureNamingFormat = value;
		}
	}

	public override string CaptureNamingTokenBasedFormat
	{
		get
		{
			return ActiveProject.CaptureNamingTokenBasedFormat;
		}
		set
		{
			ActiveProject.CaptureNamingTokenBasedFormat = value;
		}
	}

	public override int CaptureNamingCounterIncrement
	{
		get
		{
			return ActiveProject.CaptureNamingCounterIncrement;
		}
		set
		{
			ActiveProject.CaptureNamingCounterIncrement = value;
		}
	}

	public override ImportToWhichAlbum CaptureDestinationCollectionOption
	{
		get
		{
			return ActiveProject.CaptureDestinationCollectionOption;
		}
		set
		{
			ActiveProject.CaptureDestinationCollectionOption = value;
		}
	}

	public override ImportToWhichAlbum OutputDestinationCollectionOption
	{
		get
		{
			return ActiveProject.OutputDestinationCollectionOption;
		}
		set
		{
			ActiveProject.OutputDestinationCollectionOption = value;
		}
	}

	public override int ImportNamingCounter
	{
		get
		{
			return ActiveProject.ImportNamingCounter;
		}
		set
		{
			ActiveProject.ImportNamingCounter = value;
		}
	}

	public override int ImportNamingCounterIncrement
	{
		get
		{
			return ActiveProject.ImportNamingCounterIncrement;
		}
		set
		{
			ActiveProject.ImportNamingCounterIncrement = value;
		}
	}

	/// <summary>
	/// Collections always come from the root, whichever project is active.
	/// </summary>
	public override IP1ReadOnlyObservableCollection<ALLATO.Core.ModelEntities.Internals.Collections.Collection> Collections => RootProject.Collections;

	public override bool CanModifyCollections => RootProject.CanModifyCollections;

	public override bool CanAddCollection(ALLATO.Core.ModelEntities.ICollection argItem)
	{
		return RootProject.CanAddCollection(argItem);
	}

	public override bool CanDeleteCollection(ALLATO.Core.ModelEntities.ICollection argItem)
	{
		return ((ICollectionsCollection)RootProject).CanDeleteCollection(argItem);
	}

	public override void AddCollection(ALLATO.Core.ModelEntities.ICollection argCollection, ALLATO.Core.ModelEntities.ICollection argReferencePoint = null, bool argInsertBeforeReference = true)
	{
		((ICollectionsCollection)RootProject).AddCollection(argCollection, argReferencePoint, argInsertBeforeReference);
	}

	public override void DeleteCollection(ALLATO.Core.ModelEntities.ICollection argCollection)
	{
		((ICollectionsCollection)RootProject).DeleteCollection(argCollection);
	}

	public override ALLATO.Core.ModelEntities.ICollection RootCollection => RootProject;

	/// <summary>
	/// Reports false when the root has not been created yet.
	/// </summary>
	public override bool CanInsertNewCollection<T1>(ICollectionCreationParameters args)
	{
		if (RootProject != null)
		{
			return RootProject.CanInsertNewCollection<T1>(args);
		}
		return false;
	}

	public override T1 InsertNewCollection<T1>(ICollectionCreationParameters args, ALLATO.Core.ModelEntities.ICollection argReferencePoint = null, bool argInsertBeforeReference = true)
	{
		return RootProject.InsertNewCollection<T1>(args, argReferencePoint, argInsertBeforeReference);
	}

	public override bool CanContainCollection(Type argCollectionType)
	{
		return ((ICollectionsCollection)RootCollection).CanContainCollection(argCollectionType);
	}

	/// <summary>
	/// Base resources are released first; then the root is unhooked and disposed.
	/// </summary>
	protected override void ReleaseManagedResources()
	{
		base.ReleaseManagedResources();
		mRootProject.PropertyChanged -= OnRootProjectPropertyChanged;
		mRootProject.Dispose();
		// Going through the setter unhooks the active project's handler and raises the
		// routed-property notifications.
		ActiveProject = null;
	}
}
