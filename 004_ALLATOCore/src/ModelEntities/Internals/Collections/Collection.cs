/*
 * Keeps the in-memory content of one image collection of a document and turns changes to it into
 * events and virtual hooks. Each added image gets one stack in m_stackByImage and in the stacks
 * manager, and its variants pass through OnVariantAdded, which updates the counter and ids store
 * and runs Filter to sort the variant into the filtered-in or filtered-out set, with
 * FilteredStacks following. Child collections form a tree whose project is pushed down by
 * SetProject, and permanent removals go through the document. Content arrives through
 * RequestPopulateContents, the document's scheduled FillCollection(token), FillCollectionImpl and
 * a final FilterInternal. SetCollectionPersistencyData and GetCollectionPersistencyData move the
 * stored state in and out.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections.Counters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Utilities;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Threading;
using GARTARO.ResharperAnnotations;
using StackList = ALLATO.Framework.Collections.IP1ReadOnlyObservableCollection<ALLATO.Core.ModelEntities.Internals.Stack>;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	/// <summary>
	/// Base of every image collection of a document (written from what its subclasses, the
	/// document and the persistency layer call). It holds one stack per image, the child
	/// collections, the search/filter state with the filtered result set, the selection, the sort,
	/// the counts and the persistency data, and turns image and variant changes into the virtual
	/// On* hooks that the subclasses refine.
	/// </summary>
	internal abstract class Collection : UndoPropertySet, ICollection, ICollectionsCollection, ISimpleCollection, IPersistencyCollection, ICollectionFastStatsProvider
	{
		#region Fields

		/// <summary>
		/// Owns the ordered stack list, its sorting and the count of loaded variants; its
		/// SORTING_PROPERTY change is raised again here as SortedOrder and SortAscending.
		/// </summary>
		[NotNull]
		protected readonly StacksImagesVariantsManager m_stacksImagesVariantsManager;

		/// <summary>
		/// Told asynchronously about added, removed and changed variants; every call goes through
		/// the null-conditional operator, so a null engine only turns stats updates off.
		/// </summary>
		[NotNull]
		protected readonly IBriviVelDocumentSearchStatsEngine m_statsEngine;

		/// <summary>The in-memory variant links of a variant based collection; also its lock.</summary>
		[NotNull]
		protected readonly HashSet<IVariantInCollectionLink> m_variantLinksLockMe = new HashSet<IVariantInCollectionLink>();

		/// <summary>Persistent ids of the variants linked to this collection in the database.</summary>
		[NotNull]
		protected HashSet<long> m_variantLinksFromDB = new HashSet<long>();

		/// <summary>
		/// Child collections in display order; a child's position here is what
		/// GetCollectionPersistencyData stores as its Index.
		/// </summary>
		[NotNull]
		private readonly CollectionBase<Collection> m_collections;

		/// <summary>
		/// Stacks whose image has at least one filtered-in variant, kept in the same relative order
		/// as the stacks manager's list.
		/// </summary>
		[NotNull]
		private readonly CollectionBase<IImagesStack> m_filteredStacks;

		/// <summary>
		/// The observable result set in the order variants entered it; only AddFilteredIn,
		/// RemoveFilteredIn and ClearFilteredIn change it, always together with
		/// m_filteredInVariants and under the lock of m_filteredOutVariants.
		/// </summary>
		[NotNull]
		private readonly ObservableCollection<IVariant> m_unorderedFilteredVariants = new ObservableCollection<IVariant>();

		/// <summary>The same variants as m_unorderedFilteredVariants, for fast membership tests.</summary>
		[NotNull]
		private readonly HashSet<IVariant> m_filteredInVariants = new HashSet<IVariant>();

		/// <summary>Variants that the search and filter criteria leave out; the lock of the filtered state.</summary>
		[NotNull]
		private readonly HashSet<IVariant> m_filteredOutVariants = new HashSet<IVariant>();

		/// <summary>
		/// One stack per image and its own lock; a key here is what makes an image part of the
		/// collection, so AddImageCore refuses an image that is already a key.
		/// </summary>
		[NotNull]
		private readonly Dictionary<IInternalImage, Stack> m_stackByImage = new Dictionary<IInternalImage, Stack>();

		/// <summary>
		/// Falls back to the document when the constructor gets null.
		/// </summary>
		[NotNull]
		private readonly IImageRelatedDataProvider m_imageRelatedDataProvider;

		/// <summary>
		/// Guards m_priorityVariants, which is replaced as a whole array and copied on every read.
		/// </summary>
		private readonly object m_priorityVariantsLock = new object();
		private long[] m_priorityVariants = new long[0];

		/// <summary>
		/// Nesting depth of SuspendSort calls; above zero, variant property changes are stored
		/// instead of handled.
		/// </summary>
		private int m_suspendSortCount;
		/// <summary>
		/// Number of live RequestPopulateContents tokens: going from 0 to 1 starts a fill, going
		/// back to 0 cancels it.
		/// </summary>
		private int m_populateRequestCount;
		/// <summary>
		/// Number of live GetLoadingStateToken tokens; IsLoading is true while it is above zero.
		/// </summary>
		private int m_loadingTokenCount;
		/// <summary>
		/// Source of the fill now scheduled; swapped with Interlocked.Exchange so each new fill or
		/// final release cancels the previous one.
		/// </summary>
		private CancellationTokenSource m_fillCancellation;
		/// <summary>
		/// Source of the running keyword task; AddKeywordsToLibraryAsync and
		/// CancelAddKeywordsToLibrary swap it the same way.
		/// </summary>
		private CancellationTokenSource m_addKeywordsCancellation;

		private string m_name;
		private bool m_loadedFromDatabase;
		private bool m_collapsed;
		private bool m_isSharedOnline;
		private bool m_hasComments;
		private ICollection m_parentCollection;
		/// <summary>
		/// Never null: the setter turns null into the empty list.
		/// </summary>
		private IImmutableList<IVariant> m_compareVariants = ImmutableList<IVariant>.Empty;
		private IProjectCollection m_project;
		/// <summary>
		/// Never null: the CounterObject setter replaces null with a fresh simple counter.
		/// </summary>
		private ICollectionCounter m_counterObject;

		#endregion

		#region Constructor

		/// <summary>
		/// The base gets argDocument?.UndoManager, so a null document reaches the body's check and
		/// raises ArgumentNullException rather than a NullReferenceException in the initializer.
		/// </summary>
		protected Collection([NotNull] IPersistentDocument argDocument, bool argEnableTrashRestore,
			[CanBeNull] ISearchCriteria argInitialSearch, [CanBeNull] ISearchCriteria argInitialFilter,
			[NotNull] IBriviVelDocumentSearchStatsEngine argStatsEngine, [NotNull] IImageRelatedDataProvider argImageRelatedDataProvider,
			string argName, Guid? argUUID = null)
			: base(argDocument?.UndoManager)
		{
			PersistentDocument = argDocument ?? throw new ArgumentNullException(nameof(argDocument));
			m_statsEngine = argStatsEngine;
			m_imageRelatedDataProvider = argImageRelatedDataProvider ?? argDocument;
			m_name = argName;
			// A stored UUID is kept; otherwise a new one is made, so two collections never share a
			// generated UUID.
			UUID = argUUID ?? Guid.NewGuid();
			// -1 marks a collection not yet stored; HasUniqueID is true only from 0 up.
			DatabaseID = -1;
			// -1 means no stored primary variant, and no variant's PersistentId is expected to
			// match it in AddToSelectionLoaded.
			PrimaryVariantDatabaseID = -1;
			DateCreated = DateTime.Now;
			DateModified = DateCreated;

			// The bool tells a search (false) from a filter (true), the same flag
			// SearchManager.Deserialize gets in SetCollectionPersistencyData.
			SearchCriteria = argInitialSearch ?? new SearchCriteria(false);
			FiltersCriteria = argInitialFilter ?? new SearchCriteria(true);

			// The trash-restore flag is passed straight to the manager, which also owns the
			// trashed stacks that ClearContent clears.
			m_stacksImagesVariantsManager = new StacksImagesVariantsManager(argEnableTrashRestore);
			m_stacksImagesVariantsManager.PropertyChanged += StacksManagerOnPropertyChanged;
			// Both lists get their own NoUndoManager rather than the document's undo manager.
			m_collections = new CollectionBase<Collection>(NoUndoManager.CreateForTemporaryUse(nameof(m_collections)));
			m_filteredStacks = new CollectionBase<IImagesStack>(NoUndoManager.CreateForTemporaryUse(nameof(m_filteredStacks)));

			// Built from the maps, which are empty at this point, so the counts start at 0 images
			// and 0 variants.
			m_counterObject = GetSimpleCounter();
			// The selection shares the document's undo manager; its CurrentProperty change is
			// raised again as PrimaryVariant.
			SelectedVariants = new SelectedVariantCollection(this, argDocument.UndoManager);
			SelectedVariants.PropertyChanged += SelectedVariantsOnPropertyChanged;
			// Without a prioritized categories provider SearchStats stays null, which is why
			// disposal uses SearchStats?.Dispose().
			if (argDocument.PrioritizedCatagoriesProvider != null)
			{
				SearchStats = new SearchProviderStats(this, argDocument.PrioritizedCatagoriesProvider);
			}
		}

		#endregion

		#region Document

		/// <summary>The document as the model's own class, with the members that only it has.</summary>
		public BriviVelDocument Document => PersistentDocument as BriviVelDocument;

		/// <summary>The document as its interface.</summary>
		protected IBriviVelDocument IDocument => PersistentDocument;

		/// <summary>
		/// The explicit interface members below forward to the document; the fast-stats ones give
		/// false or null when the document is not a BriviVelDocument.
		/// </summary>
		IBriviVelDocument IDocumentProvider.Document => PersistentDocument;

		bool ICollectionFastStatsProvider.CanGetFastSearchStatsForCategory(FilterCategoryType argCategory) =>
			Document?.CanGetFastSearchStatsForCategoryForCollection(this, argCategory) ?? false;

		IEnumerable<BaseFilterCategoryMetadataSlim> ICollectionFastStatsProvider.GetFastStatsForCategory(FilterCategoryType argCategory, CancellationToken argCancellationToken) =>
			Document?.GetFastStatsForCategoryForCollection(this, argCategory, argCancellationToken);

		IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> ICollectionFastStatsProvider.GetFastStatsForCategories(IEnumerable<FilterCategoryType> argCategories, CancellationToken argCancellationToken) =>
			Document?.GetFastStatsForCategoriesForCollection(this, argCategories, argCancellationToken, null);

		IPersistentDocument IPersistencyCollection.Document => PersistentDocument;

		/// <summary>
		/// Set once in the constructor and never null after it.
		/// </summary>
		[NotNull]
		protected internal IPersistentDocument PersistentDocument { get; }

		/// <summary>
		/// Null when the document is not an IInternalDocument; FillCollection then does nothing and
		/// IsDirty is not passed on.
		/// </summary>
		[CanBeNull]
		internal IInternalDocument InternalDocument => PersistentDocument as IInternalDocument;

		[NotNull]
		protected IImageRelatedDataProvider ImageRelatedDataProvider => m_imageRelatedDataProvider;

		/// <summary>The collection's read/write lock; smart albums assert that they do not hold its write lock.</summary>
		[NotNull]
		protected ReaderWriterLockSlim CollectionLocks { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		#endregion

		#region Identity and state

		/// <summary>
		/// Setting the same name raises nothing; a different one raises Name with emitEvent true.
		/// </summary>
		public virtual string Name
		{
			get => m_name;
			protected set
			{
				if (m_name == value)
				{
					return;
				}
				m_name = value;
				OnPropertyChanged(nameof(Name), true);
			}
		}

		public Guid UUID { get; protected set; }

		/// <summary>
		/// -1 until the collection is stored; GetUniqueID returns it as is.
		/// </summary>
		public long DatabaseID { get; set; }

		public DateTime? DateCreated { get; set; }

		public DateTime? DateModified { get; set; }

		public DateTime? ContentModifiedDate { get; set; }

		public string CloudId { get; set; }

		/// <summary>
		/// Stored and read by callers; nothing in this class reads it.
		/// </summary>
		public bool InstantPersist { get; set; }

		/// <summary>
		/// Once true, AddToSelectionLoaded leaves the selection alone, so a user's selection is not
		/// replaced by the stored one as more variants load.
		/// </summary>
		public bool UserSelectedVariantsAfterLoading { get; set; }

		/// <summary>A collection that needs saving makes its document need saving too.</summary>
		public override bool IsDirty
		{
			get => base.IsDirty;
			set
			{
				base.IsDirty = value;
				// Only true is passed on: clearing this collection's flag never clears the
				// document's.
				if (value && InternalDocument != null)
				{
					InternalDocument.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// The virtual flags below are fixed in this base and changed by overriding, never by
		/// assignment.
		/// </summary>
		public virtual bool IsPersistable => true;

		public virtual bool ShouldPersistStacks => true;

		public virtual bool IsTemporaryCollection => false;

		public virtual bool IsVariantBased => false;

		public virtual bool IsContainerOnly => false;

		public bool IsCatalogTrashCollection => this is CatalogTrashCollection;

		/// <summary>Whether the collection is one of the document's selected collections.</summary>
		public bool IsSelectedCollection => IDocument?.SelectedCollections?.Any(c => ReferenceEquals(c.Collection, this)) ?? false;

		/// <summary>Set by collections whose children follow their changes.</summary>
		protected bool ShouldUpdateChildren { get; set; }

		/// <summary>
		/// Collapsed, IsSharedOnline and HasComments skip equal values; Collapsed raises with
		/// emitEvent true, the other two with false.
		/// </summary>
		public bool Collapsed
		{
			get => m_collapsed;
			set
			{
				if (m_collapsed == value)
				{
					return;
				}
				m_collapsed = value;
				OnPropertyChanged(nameof(Collapsed), true);
			}
		}

		public bool IsSharedOnline
		{
			get => m_isSharedOnline;
			set
			{
				if (m_isSharedOnline == value)
				{
					return;
				}
				m_isSharedOnline = value;
				OnPropertyChanged(nameof(IsSharedOnline), false);
			}
		}

		public bool HasComments
		{
			get => m_hasComments;
			set
			{
				if (m_hasComments == value)
				{
					return;
				}
				m_hasComments = value;
				OnPropertyChanged(nameof(HasComments), false);
			}
		}

		/// <summary>A user collection can be renamed and shared; the fixed, recent and folder ones say otherwise.</summary>
		public virtual bool CanRename => true;

		public virtual bool CanShare => true;

		public virtual bool CanSetName(string argNewName)
		{
			// Null, empty and whitespace-only names are refused, as is any name when CanRename is
			// false.
			return CanRename && !string.IsNullOrWhiteSpace(argNewName);
		}

		/// <summary>
		/// Returns false and changes nothing for a refused name; an accepted name equal to the
		/// current one raises no Name change but still moves DateModified.
		/// </summary>
		public virtual bool Rename(string newName)
		{
			if (!CanSetName(newName))
			{
				return false;
			}
			Name = newName;
			DateModified = DateTime.Now;
			return true;
		}

		public long GetUniqueID() => DatabaseID;

		public bool HasUniqueID() => DatabaseID >= 0;

		#endregion

		#region Property changes

		/// <summary>
		/// Hides the base overloads so that calls from this class default emitEvent to true.
		/// </summary>
		protected new void OnPropertyChanged(string propertyName, bool emitEvent = true)
		{
			base.OnPropertyChanged(new PropertyChangedEventArgs(propertyName), emitEvent);
		}

		protected new void OnPropertyChanged(PropertyChangedEventArgs e, bool emitEvent = true)
		{
			base.OnPropertyChanged(e, emitEvent);
		}

		private void StacksManagerOnPropertyChanged(object argSender, PropertyChangedEventArgs argE)
		{
			// Only the sorting property is passed on; other changes of the manager are dropped
			// here.
			if (argE.PropertyName == StacksImagesVariantsManager.SORTING_PROPERTY)
			{
				OnPropertyChanged(nameof(SortedOrder), true);
				OnPropertyChanged(nameof(SortAscending), true);
			}
		}

		private void SelectedVariantsOnPropertyChanged(object argSender, PropertyChangedEventArgs argE)
		{
			// The current selected variant is the primary variant, so its change is raised under
			// the PrimaryVariant name.
			if (argE.PropertyName == SelectedVariantCollection.CurrentProperty)
			{
				OnPropertyChanged(nameof(PrimaryVariant), false);
			}
		}

		#endregion

		#region Hierarchy

		public ICollection ParentCollection
		{
			get => m_parentCollection;
			// InsertCollectionCore and RemoveCollectionCore write the field directly, so a move
			// between parents raises no ParentCollection change.
			internal set
			{
				if (ReferenceEquals(m_parentCollection, value))
				{
					return;
				}
				m_parentCollection = value;
				OnPropertyChanged(nameof(ParentCollection), false);
			}
		}

		/// <summary>The project that holds this collection, set when it is put under one.</summary>
		public IProjectCollection Project => m_project;

		/// <summary>Puts this collection and its children under a project (none with null).</summary>
		internal void SetProject(IProjectCollection argProject, bool argIsLoadingFromSource)
		{
			// Events and OnProjectChanged run only when the project really changes, but the
			// children are always visited so that the whole subtree matches.
			if (!ReferenceEquals(m_project, argProject))
			{
				m_project = argProject;
				OnPropertyChanged(nameof(Project), false);
				OnProjectChanged(argIsLoadingFromSource);
			}
			// A project passes itself down; any other collection passes on the project it was
			// given. With project P holding album A holding B, P inserting A makes A.SetProject(P)
			// and then B.SetProject(P).
			var childProject = this as IProjectCollection ?? argProject;
			// ToList iterates over a copy, so a child that changes the list while handling its
			// project does not break the loop.
			foreach (var child in m_collections.ToList())
			{
				child.SetProject(childProject, argIsLoadingFromSource);
			}
		}

		IPersistencyCollection IPersistencyCollection.Project => Project as IPersistencyCollection;

		protected virtual void OnProjectChanged(bool argIsLoadingFromSource)
		{
		}

		[NotNull]
		public IP1ReadOnlyObservableCollection<Collection> Collections => m_collections;

		IP1ReadOnlyObservableCollection<ICollection> ICollectionsProvider.Collections => m_collections;

		public virtual bool CanModifyCollections => true;

		/// <summary>
		/// The base allows no child type at all, so CanAddCollection, CanInsertNewCollection and
		/// loaded inserts fail unless a subclass overrides this.
		/// </summary>
		public virtual bool CanContainCollection(Type argCollectionType)
		{
			return false;
		}

		protected virtual bool CanContainCollection(Collection collection)
		{
			return collection != null && CanContainCollection(collection.GetType());
		}

		public bool CanAddCollection(ICollection argItem)
		{
			// Refuses this collection itself and any collection that already contains this one, so
			// a cycle cannot form: if A holds B, B.CanAddCollection(A) is false.
			return argItem is Collection c && CanModifyCollections && !ReferenceEquals(c, this) && !c.HasCollection(this) && CanContainCollection(c);
		}

		public bool CanDeleteCollection(ICollection argItem)
		{
			// Only direct children can be deleted.
			return argItem is Collection c && CanModifyCollections && m_collections.Contains(c);
		}

		void ICollectionsCollection.AddCollection(ICollection argCollection, ICollection argReferencePoint, bool argInsertBeforeReference)
		{
			// A non-null argument that is not a Collection throws InvalidCastException from the
			// cast.
			AddCollection((Collection)argCollection, argReferencePoint as Collection, argInsertBeforeReference);
		}

		/// <summary>
		/// Adds a child, or moves it here from where it was, next to the reference point (at the end
		/// without one).
		/// </summary>
		public virtual void AddCollection(Collection collection, Collection referencePoint = null, bool argInsertBeforeReference = true)
		{
			// No CanAddCollection check is made here; that check is left to the callers.
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			// A child moved inside the same parent is taken out first, so the index below is
			// counted without it; a child from another parent leaves it through that parent's
			// RemoveCollectionCore.
			if (ReferenceEquals(collection.ParentCollection, this))
			{
				m_collections.Remove(collection);
			}
			else
			{
				(collection.ParentCollection as Collection)?.RemoveCollectionCore(collection);
			}

			// With children [A, B, C], moving A after C: after removal [B, C], C is at 1,
			// after-insert gives 2, result [B, C, A]. A missing reference appends at the end.
			var index = referencePoint == null ? -1 : m_collections.IndexOf(referencePoint);
			if (index < 0)
			{
				index = m_collections.Count;
			}
			else if (!argInsertBeforeReference)
			{
				index++;
			}

			// Not new and not loading: both collections become dirty, but the document is not
			// asked to add the child again.
			InsertCollectionCore(index, collection, false, false);
		}

		public void DeleteCollection(ICollection argCollection)
		{
			if (!CanDeleteCollection(argCollection))
			{
				throw new InvalidOperationException("Cannot delete collection");
			}
			RemoveCollection((Collection)argCollection, true);
		}

		/// <summary>
		/// A non-permanent removal only detaches; a permanent one also removes the whole subtree
		/// from the document and disposes the child.
		/// </summary>
		protected virtual void RemoveCollection(Collection collection, bool permanent)
		{
			RemoveCollectionCore(collection);
			if (permanent)
			{
				PersistentDocument.RemoveCollections(collection.GetFlattenCollectionsList().Cast<IPersistencyCollection>().ToList());
				collection.Dispose();
			}
		}

		public bool CanInsertNewCollection<T>(ICollectionCreationParameters args) where T : class, ICollection
		{
			// All three must agree: this collection can change its children, accepts the type, and
			// the document can create one with these arguments.
			return CanModifyCollections && CanContainCollection(typeof(T)) && IDocument.CanCreateCollection<T>(args);
		}

		public T InsertNewCollection<T>(ICollectionCreationParameters args, ICollection argReferencePoint = null, bool argInsertBeforeReference = true)
			where T : class, ICollection
		{
			if (!CanInsertNewCollection<T>(args))
			{
				throw new InvalidOperationException("Cannot insert new collection of type " + typeof(T).Name);
			}
			// The document creates the collection; the position is then worked out as in
			// AddCollection.
			var collection = IDocument.CreateCollection<T>(args);
			var index = argReferencePoint is Collection reference ? m_collections.IndexOf(reference) : -1;
			if (index < 0)
			{
				index = m_collections.Count;
			}
			else if (!argInsertBeforeReference)
			{
				index++;
			}
			// A created object that is not a Collection reaches InsertCollectionCore as null and
			// makes it throw.
			InsertCollectionCore(index, collection as Collection, true, false);
			return collection;
		}

		protected internal void InsertCollectionCore(int argIndex, Collection argCollection, bool argIsNewCollection, bool argIsBeingLoadedFromSource)
		{
			if (argCollection == null)
			{
				throw new ArgumentNullException(nameof(argCollection));
			}
			// The index is clamped into 0..Count: with 3 children, -1 inserts at 0 and 10 inserts
			// at 3.
			m_collections.Insert(Math.Max(0, Math.Min(argIndex, m_collections.Count)), argCollection);
			argCollection.m_parentCollection = this;
			// The child's project is this collection when it is a project, otherwise this
			// collection's own project.
			var project = this as IProjectCollection ?? Project;
			argCollection.SetProject(project, argIsBeingLoadedFromSource);
			(project as ProjectCollectionBase)?.AddCollectionToProject(argCollection, argIsBeingLoadedFromSource);

			// While loading, nothing becomes dirty and nothing is added to the document, since the
			// data already comes from storage.
			if (!argIsBeingLoadedFromSource)
			{
				IsDirty = true;
				argCollection.IsDirty = true;
				if (argIsNewCollection)
				{
					PersistentDocument.AddCollections(new IPersistencyCollection[] { argCollection });
				}
			}
			// While loading the change is recorded with emitEvent false.
			OnPropertyChanged(nameof(Collections), !argIsBeingLoadedFromSource);
		}

		protected internal void AddCollectionCore(Collection argCollection, bool argIsNewCollection, bool argIsBeingLoadedFromSource)
		{
			InsertCollectionCore(m_collections.Count, argCollection, argIsNewCollection, argIsBeingLoadedFromSource);
		}

		protected internal bool RemoveCollectionCore(Collection argCollection)
		{
			// False for null and for a collection that is not a direct child; nothing else changes
			// then.
			if (argCollection == null || !m_collections.Remove(argCollection))
			{
				return false;
			}
			((this as IProjectCollection ?? Project) as ProjectCollectionBase)?.RemoveCollectionFromProject(argCollection);
			// Only the parent link is cleared; the child keeps its Project value until a later
			// SetProject.
			argCollection.m_parentCollection = null;
			IsDirty = true;
			OnPropertyChanged(nameof(Collections), true);
			return true;
		}

		/// <summary>Takes out every child and returns them.</summary>
		protected internal Collection[] ClearCollectionsCore(bool argPermanent)
		{
			// The array snapshot is both iterated and returned, so the removals do not disturb the
			// loop.
			var removed = m_collections.ToArray();
			foreach (var collection in removed)
			{
				RemoveCollectionCore(collection);
			}
			// A permanent clear removes every removed child's subtree from the document but does
			// not dispose the children; they are handed back to the caller.
			if (argPermanent && removed.Length > 0)
			{
				PersistentDocument.RemoveCollections(removed.SelectMany(c => c.GetFlattenCollectionsList()).Cast<IPersistencyCollection>().ToList());
			}
			return removed;
		}

		protected virtual bool CanInsertLoadedCollection(Collection argCollection)
		{
			return argCollection != null && CanContainCollection(argCollection.GetType());
		}

		protected virtual bool InsertLoadedCollection(Collection argCollection)
		{
			if (!CanInsertLoadedCollection(argCollection))
			{
				return false;
			}
			// Appended with the loading flag: not marked dirty, not added to the document, and the
			// Collections change goes out with emitEvent false.
			InsertCollectionCore(m_collections.Count, argCollection, false, true);
			return true;
		}

		bool IPersistencyCollection.CanInsertLoadedCollection(ICollection collection) => CanInsertLoadedCollection(collection as Collection);

		bool IPersistencyCollection.InsertLoadedCollection(ICollection collection) => InsertLoadedCollection(collection as Collection);

		/// <summary>Writes this collection and its children (not their stacks) to the database.</summary>
		protected void InsertOrUpdateCollectionToDBWithoutInsertingStacksRecursive(Collection argCollection)
		{
			// Parent first, then its descendants in GetFlattenCollectionsList order.
			foreach (var collection in argCollection.GetFlattenCollectionsList())
			{
				PersistentDocument.InsertOrUpdateCollectionToDBWithoutInsertingStacks(collection);
			}
		}

		/// <summary>This collection followed by all its descendants, depth first.</summary>
		internal List<Collection> GetFlattenCollectionsList()
		{
			// Pre-order: for P holding A (which holds B) and C, the list is P, A, B, C.
			var result = new List<Collection> { this };
			foreach (var child in m_collections.ToList())
			{
				result.AddRange(child.GetFlattenCollectionsList());
			}
			return result;
		}

		public int GetChildCollectionIndex(ICollection argChildCollection)
		{
			return m_collections.IndexOf(argChildCollection);
		}

		public bool HasCollection(ICollection activePrj, bool immediateOnly = false)
		{
			// Depth-first over copies of the child lists; with immediateOnly only direct children
			// count.
			foreach (var child in m_collections.ToList())
			{
				if (ReferenceEquals(child, activePrj) || (!immediateOnly && child.HasCollection(activePrj)))
				{
					return true;
				}
			}
			return false;
		}

		public void SortCollectionsSource(bool argSortChildCollections)
		{
			// OrderBy is stable, so names equal under the current culture ignoring case keep their
			// relative order.
			var sorted = m_collections.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
			for (var i = 0; i < sorted.Count; i++)
			{
				// The list is reordered with Move: for [b, A, c], sorted is [A, b, c]; A sits at 1
				// and is moved to 0, after which b and c are already in place.
				var oldIndex = m_collections.IndexOf(sorted[i]);
				if (oldIndex != i)
				{
					m_collections.Move(oldIndex, i);
				}
			}
			if (argSortChildCollections)
			{
				foreach (var child in sorted)
				{
					child.SortCollectionsSource(true);
				}
			}
		}

		public bool HasAnyImagesIncludingChildCollections()
		{
			// True as soon as this collection or any descendant has a non-zero image count,
			// predicted or exact.
			return TotalNumberOfImages > 0 || m_collections.Any(c => c.HasAnyImagesIncludingChildCollections());
		}

		#endregion

		#region Counts

		[NotNull]
		protected ICollectionCounter CounterObject
		{
			get => m_counterObject;
			// Assigning null installs a new simple counter built from the content loaded at that
			// moment.
			set => m_counterObject = value ?? GetSimpleCounter();
		}

		/// <summary>
		/// An exact counter of images and variants, starting from what is loaded now, that raises the
		/// count changes of this collection.
		/// </summary>
		[NotNull]
		protected ICollectionCounter GetSimpleCounter()
		{
			long images;
			lock (m_stackByImage)
			{
				// Each count is read under the lock of the map it comes from.
				images = m_stackByImage.Count;
			}
			long variants;
			lock (m_filteredOutVariants)
			{
				// Every loaded variant has been filtered once and so sits in exactly one of the
				// two sets, which makes their sum the variant count.
				variants = m_filteredInVariants.Count + m_filteredOutVariants.Count;
			}
			// The callbacks raise the count properties with emitEvent false whenever the counter
			// changes.
			return new Counters.CollectionCounter(
				new Counter(() => OnPropertyChanged(nameof(TotalNumberOfImages), false), images),
				new Counter(() => OnPropertyChanged(nameof(TotalNumberOfVariants), false), variants));
		}

		/// <summary>Counts known from the database before the content is loaded.</summary>
		protected virtual void ChangeCounterBasedOnCollectionData(ICollectionCountData argData)
		{
			// Null data leaves the current counter in place.
			if (argData == null)
			{
				return;
			}
			// Predicted counters start from the stored counts, so the totals are right before any
			// content is loaded.
			CounterObject = new Counters.CollectionCounter(
				new PredictedCounter(() => OnPropertyChanged(nameof(TotalNumberOfImages), false), argData.ImageCount),
				new PredictedCounter(() => OnPropertyChanged(nameof(TotalNumberOfVariants), false), argData.VariantCount));
			OnPropertyChanged(nameof(TotalNumberOfImages), false);
			OnPropertyChanged(nameof(TotalNumberOfVariants), false);
		}

		public virtual bool IsItemsCountKnownEvenOnUnloaded => true;

		public virtual long TotalNumberOfImages => CounterObject.TotalNumberOfImages;

		public virtual long TotalNumberOfVariants => CounterObject.TotalNumberOfVariants;

		/// <summary>
		/// Unlike the two totals above, this counts only what the stacks manager holds now, never a
		/// prediction.
		/// </summary>
		public virtual long TotalNumberOfLoadedVariants => m_stacksImagesVariantsManager.GetVariantsCount();

		protected bool TrySetPredictedTotalNumberOfImages(long argNumber)
		{
			// The counter decides whether the prediction is taken; the count property is raised
			// only when it is.
			var result = CounterObject.SetPredictedTotalNumberOfImages(argNumber);
			if (result)
			{
				OnPropertyChanged(nameof(TotalNumberOfImages), false);
			}
			return result;
		}

		protected bool TrySetPredictedTotalNumberOfVariants(long argNumber)
		{
			var result = CounterObject.SetPredictedTotalNumberOfVariants(argNumber);
			if (result)
			{
				OnPropertyChanged(nameof(TotalNumberOfVariants), false);
			}
			return result;
		}

		#endregion

		#region Stacks and images

		public StackList Stacks => m_stacksImagesVariantsManager.StacksReadOnlyObservableCollection;

		IP1ReadOnlyObservableCollection<IImagesStack> ICollection.Stacks => m_stacksImagesVariantsManager.StacksReadOnlyObservableCollection;

		/// <summary>The lock of the stacks.</summary>
		public IReadWriteSynchronizationObject StacksSynchronizationObject => m_stacksImagesVariantsManager.StacksReadWriteSynchronizationObject;

		/// <summary>
		/// Stacks that are not IPersistencyStack are left out of what gets stored.
		/// </summary>
		IEnumerable<IPersistencyStack> IPersistencyCollection.Stacks => m_stacksImagesVariantsManager.Stacks.OfType<IPersistencyStack>();

		/// <summary>
		/// BeforeAddStack and AfterAddStack are raised around the insertion of each new stack into
		/// the manager by AddImageCore.
		/// </summary>
		public event EventHandler BeforeAddStack;

		public event EventHandler AfterAddStack;

		public event EventHandler<PropertyChangedEventArgsAndStack> StackPropertyChangedEvent;

		public IEnumerable<IImage> Images => m_stacksImagesVariantsManager.GetAllImages();

		public IEnumerable<IImage> GetAllImages() => m_stacksImagesVariantsManager.GetAllImages();

		[NotNull]
		protected internal IEnumerable<IInternalImage> GetAllInternalImages()
		{
			lock (m_stackByImage)
			{
				// Returns a copy, so callers can enumerate while images are added or removed.
				return m_stackByImage.Keys.ToList();
			}
		}

		public IEnumerable<IImage> GetAllFilteredImages()
		{
			// Images of the result set, each once, in the order of their first filtered-in
			// variant.
			return GetAllFilteredVariants().Select(v => v.Image).Distinct().ToList();
		}

		public IImage GetImage(string argUUID)
		{
			// Compares with Guid.ToString(), which gives lowercase hyphenated text, and plain
			// string equality, so an uppercase or braced form of the same GUID finds nothing.
			return GetAllImages().FirstOrDefault(i => i.UUID.ToString() == argUUID);
		}

		public IEnumerable<IImage> GetSelectedImages()
		{
			// Distinct images of the selected variants; an image with two selected variants
			// appears once.
			return SelectedVariants.Select(v => v.Image).Distinct().ToList();
		}

		protected bool ContainsImageLoadedInMemory(IInternalImage argImage)
		{
			lock (m_stackByImage)
			{
				// A null image is reported as not loaded.
				return argImage != null && m_stackByImage.ContainsKey(argImage);
			}
		}

		/// <summary>Makes the stack that holds an image in this collection.</summary>
		protected virtual Stack CreateStackForImage([NotNull] IInternalImage argImage, [CanBeNull] IStackDatabaseData argStackDatabaseData,
			[CanBeNull] ImageCollectionProperties argImageCollectionProperties)
		{
			// The base ignores the stored stack data; the collection properties go to the new
			// stack.
			return new Stack(this, argImage, argImageCollectionProperties);
		}

		/// <summary>Whether the images may be added (CanAddImagesCore decides).</summary>
		public bool CanAddImages(IEnumerable<IImage> argImages) => argImages != null && CanAddImagesCore(argImages);

		/// <summary>Adds the images with all their stacks; callers ask CanAddImages first.</summary>
		public virtual void AddImages(IEnumerable<IImage> argImages)
		{
			// Images that are not IInternalImage are dropped; CanAddImages is not consulted here.
			AddImagesCore(argImages?.OfType<IInternalImage>().ToList(), false);
		}

		/// <summary>
		/// The base CanModifyContents is false, so neither images nor variants can be added or
		/// removed unless a subclass changes it.
		/// </summary>
		protected virtual bool CanAddImagesCore(IEnumerable<IImage> argImages) => CanModifyContents;

		protected virtual bool CanRemoveImagesCore(IEnumerable<IImage> argImages) => CanModifyContents;

		protected internal void AddImagesCore(IEnumerable<IInternalImage> argImages, bool argFromPersistence = false)
		{
			if (argImages == null)
			{
				return;
			}
			// Works on a copy; images already in the collection are skipped by AddImageCore.
			foreach (var image in argImages.ToList())
			{
				AddImageCore(image, argFromPersistence);
			}
		}

		protected internal bool AddImageCore(IInternalImage argImage, bool argFromPersistence)
		{
			return AddImageCore(argImage, argFromPersistence, null, null);
		}

		private bool AddImageCore(IInternalImage argImage, bool argFromPersistence, IStackDatabaseData argStackData, ImageCollectionProperties argProperties)
		{
			// A disposed or disposing collection takes nothing, so no event handlers are attached
			// to a collection being torn down.
			if (argImage == null || IsDisposed || IsDisposing)
			{
				return false;
			}

			Stack stack;
			// The check and the registration share one lock, so of two threads adding the same
			// image only one gets past it.
			lock (m_stackByImage)
			{
				if (m_stackByImage.ContainsKey(argImage))
				{
					return false;
				}
				stack = CreateStackForImage(argImage, argStackData, argProperties);
				// A subclass may refuse an image by returning null from CreateStackForImage; the
				// image is then not registered.
				if (stack == null)
				{
					return false;
				}
				m_stackByImage.Add(argImage, stack);
			}

			BeforeAddStack?.Invoke(this, EventArgs.Empty);
			// The stack enters the manager between the two events.
			m_stacksImagesVariantsManager.AddStack(stack);
			stack.PropertyChanged += StackOnPropertyChanged;
			// Handlers are attached for every variant of the image, so later property changes and
			// created or deleted variants reach this collection.
			argImage.Variants.CollectionChanged += Variants_CollectionChanged;
			foreach (var variant in argImage.Variants.ToList())
			{
				variant.PropertyChangedOldNewVal += v_PropertyChanged;
			}
			AfterAddStack?.Invoke(this, EventArgs.Empty);

			// The image is counted before its variants, through the overridable hook.
			OnImageAdded(argImage, argFromPersistence);

			var added = new List<IVariant>();
			// Each variant that belongs here is counted, stored in the ids store, filtered and,
			// when loaded from storage, checked against the stored selection.
			foreach (var variant in GetVariantsForASingleImageFromCollection(argImage))
			{
				OnVariantAdded(variant, argFromPersistence ? HowVariantWasAddedEnum.LoadedFromPersistence : HowVariantWasAddedEnum.AddedExistingIntoCollection);
				added.Add(variant);
			}

			// Only a user add tells the document about the new stack; stacks coming from storage
			// already exist there.
			if (!argFromPersistence && ShouldPersistStacks && stack is IPersistencyStack persistencyStack)
			{
				PersistentDocument.OnStackAdded(persistencyStack);
			}

			if (added.Count > 0)
			{
				// All variants of the image go to the stats engine as one batch.
				m_statsEngine?.UpdateSearchStatsWithNewVariantsAsync(this, added);
			}

			// Loading from storage leaves the dates and the dirty flag untouched.
			if (!argFromPersistence)
			{
				ContentModifiedDate = DateTime.Now;
				IsDirty = true;
			}
			// Done last, when the variants are known, so the manager can place the stack by the
			// current sort.
			m_stacksImagesVariantsManager.MoveStacksIfNeeded(new[] { stack });
			return true;
		}

		protected internal void RemoveImagesCore(IEnumerable<IInternalImage> argImages)
		{
			if (argImages == null)
			{
				return;
			}
			// Works on a copy; images not in the collection are skipped by RemoveImageCore.
			foreach (var image in argImages.ToList())
			{
				RemoveImageCore(image);
			}
		}

		protected virtual void RemoveImageCore(IInternalImage argImage)
		{
			if (argImage == null)
			{
				return;
			}

			Stack stack;
			lock (m_stackByImage)
			{
				// An image that is not in the collection is ignored.
				if (!m_stackByImage.TryGetValue(argImage, out stack))
				{
					return;
				}
				m_stackByImage.Remove(argImage);
			}

			foreach (var variant in argImage.Variants.ToList())
			{
				variant.PropertyChangedOldNewVal -= v_PropertyChanged;
				// Only variants that went through filtering are removed, so in a variant-based
				// collection variants that were never linked are not reported as removed.
				if (IsVariantInLoadedContent(variant))
				{
					OnVariantRemoved(variant);
				}
			}
			argImage.Variants.CollectionChanged -= Variants_CollectionChanged;

			stack.PropertyChanged -= StackOnPropertyChanged;
			// The stack leaves the manager and the filtered stacks before the document is told and
			// before it is disposed.
			m_stacksImagesVariantsManager.RemoveStack(stack);
			RemoveFilteredStack(stack);
			if (ShouldPersistStacks && stack is IPersistencyStack persistencyStack)
			{
				PersistentDocument.OnStackRemoved(persistencyStack);
			}
			OnImageRemoved(argImage);
			stack.Dispose();

			ContentModifiedDate = DateTime.Now;
			IsDirty = true;
		}

		private bool IsVariantInLoadedContent(IVariant argVariant)
		{
			lock (m_filteredOutVariants)
			{
				// Both sets are read under the one lock that guards them, so a variant moving
				// between them is never missed.
				return m_filteredInVariants.Contains(argVariant) || m_filteredOutVariants.Contains(argVariant);
			}
		}

		protected virtual void OnImageAdded(IInternalImage argImage, bool argStackFromPersistence)
		{
			// The flag tells the counter whether the image comes from storage.
			CounterObject.AddItem(argImage, argStackFromPersistence);
		}

		protected virtual void OnImageRemoved(IInternalImage argImage)
		{
			CounterObject.RemoveItem(argImage);
		}

		/// <summary>The variants of an image that belong to this collection: all of them, unless the collection is variant based.</summary>
		internal virtual IEnumerable<IVariant> GetVariantsForASingleImageFromCollection(IInternalImage argImage)
		{
			// Returns a copy of the image's list, taken at the call.
			return argImage.Variants.ToList();
		}

		private void StackOnPropertyChanged(object argSender, PropertyChangedEventArgs argE)
		{
			if (argSender is IImagesStack stack)
			{
				// Stack property changes are passed on with the stack that raised them.
				StackPropertyChangedEvent?.Invoke(this, new PropertyChangedEventArgsAndStack(stack, argE));
			}
		}

		/// <summary>Creates the collection's stack for a stored image, with its stored stack and collection properties.</summary>
		public virtual bool CanInsertLoadedImage(IPersistencyImage argImage)
		{
			// False for an image that is not an IInternalImage or is already loaded here.
			return argImage is IInternalImage image && !ContainsImageLoadedInMemory(image);
		}

		public virtual void InsertLoadedImage(IPersistencyImage argImage, IStackDatabaseData argStackData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
		{
			// Images that are not IInternalImage are ignored; the rest are added as coming from
			// storage, which skips the dirty flag and the document's stack notification.
			if (!(argImage is IInternalImage image))
			{
				return;
			}
			// The document calls this from its InsertLoadedImageIntoCollection, which does the
			// rest of the loading work.
			AddImageCore(image, true, argStackData, argImageCollectionProperties);
		}

		public void InsertNewStackAfterOrBeforeSelected(IImagesStack argNewStack, IImagesStack argDestinationStack, bool argInsertBeforeSelected = false, Action argCallback = null)
		{
			// Stacks that are not Stack instances reach the manager as null.
			m_stacksImagesVariantsManager.InsertNewStackAfterOrBeforeSelected(argNewStack as Stack, argDestinationStack as Stack, argInsertBeforeSelected, argCallback);
		}

		#endregion

		#region Variants

		internal virtual event EventHandler<IEnumerable<IVariant>> VariantsAdded;

		internal virtual event EventHandler<IEnumerable<IVariant>> VariantsRemoved;

		public event EventHandler<NotifyCollectionChangedEventArgs> VariantsInCollectionChanged;

		protected virtual void OnVariantAdded(IVariant argVariant, HowVariantWasAddedEnum argHowVariantWasAdded)
		{
			// The counter learns whether the variant comes from storage, as with images.
			CounterObject.AddItem(argVariant, argHowVariantWasAdded == HowVariantWasAddedEnum.LoadedFromPersistence);
			IdsStore.AddVariant(argVariant);
			// Filtering runs before the event, so handlers already see the variant in or out of
			// the result set.
			Filter(argVariant);
			VariantsInCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, argVariant));
			// Only variants loaded from storage can restore the stored selection.
			if (argHowVariantWasAdded == HowVariantWasAddedEnum.LoadedFromPersistence)
			{
				AddToSelectionLoaded(argVariant);
			}
		}

		protected virtual void OnVariantRemoved(IVariant argVariant)
		{
			// The counter and ids store are updated first, then the in-memory links, the result
			// set, the selection, listeners and stats.
			CounterObject.RemoveItem(argVariant);
			IdsStore.RemoveVariant(argVariant);
			// A variant that leaves the collection loses its in-memory link too (variant-based
			// collections keep their links here; their logic deletes the stored link).
			lock (m_variantLinksLockMe)
			{
				// All links of the variant go, matched by reference.
				m_variantLinksLockMe.RemoveWhere(l => ReferenceEquals(l.Variant, argVariant));
			}
			// The variant leaves both sets under one lock; only leaving the result set changes
			// FilteredVariantCount and raises it.
			bool wasFiltered;
			lock (m_filteredOutVariants)
			{
				m_filteredOutVariants.Remove(argVariant);
				wasFiltered = RemoveFilteredIn(argVariant);
			}
			if (wasFiltered)
			{
				OnPropertyChanged(nameof(FilteredVariantCount), false);
			}
			// A removed variant cannot stay selected.
			if (SelectedVariants.Contains(argVariant))
			{
				SelectedVariants.Unselect(argVariant);
			}
			VariantsInCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, argVariant));
			UpdateSearchStatsAfterVariantRemoval(argVariant);
		}

		protected virtual void UpdateSearchStatsAfterVariantRemoval(IVariant argVariant)
		{
			m_statsEngine?.UpdateSearchStatsWithDeletedVariantsAsync(this, new[] { argVariant });
		}

		/// <summary>Adds a loaded variant to the selection when the stored selection names it.</summary>
		protected virtual void AddToSelectionLoaded(IVariant argVariant)
		{
			// Nothing is restored once the user has chosen a selection after loading.
			if (UserSelectedVariantsAfterLoading)
			{
				return;
			}
			// With stored primary 42 and stored ids {7, 42}: variant 42 becomes Current and
			// variant 7 is selected.
			if (argVariant.PersistentId == PrimaryVariantDatabaseID)
			{
				SelectedVariants.Current = argVariant;
			}
			else if (SelectedVariantIds != null && SelectedVariantIds.Contains(argVariant.PersistentId) && !SelectedVariants.Contains(argVariant))
			{
				// The Contains check keeps an already selected variant from being selected twice.
				SelectedVariants.Select(argVariant);
			}
		}

		/// <summary>Follows variants created in or deleted from an image of this collection.</summary>
		protected virtual void Variants_CollectionChanged(object argSender, NotifyCollectionChangedEventArgs argEventArgs)
		{
			// Deleted variants lose the handler and, if they went through filtering, are removed
			// through OnVariantRemoved.
			if (argEventArgs.OldItems != null)
			{
				foreach (var variant in argEventArgs.OldItems.OfType<IVariant>())
				{
					variant.PropertyChangedOldNewVal -= v_PropertyChanged;
					if (IsVariantInLoadedContent(variant))
					{
						OnVariantRemoved(variant);
					}
				}
			}
			if (argEventArgs.NewItems != null)
			{
				var added = new List<IVariant>();
				foreach (var variant in argEventArgs.NewItems.OfType<IVariant>())
				{
					variant.PropertyChangedOldNewVal += v_PropertyChanged;
					// A variant-based collection holds only linked variants, so a variant just
					// created in one of its images is followed but not added.
					if (!IsVariantBased)
					{
						OnVariantAdded(variant, HowVariantWasAddedEnum.CreatedOrCloned);
						added.Add(variant);
					}
				}
				// New variants go to the stats engine as one batch.
				if (added.Count > 0)
				{
					m_statsEngine?.UpdateSearchStatsWithNewVariantsAsync(this, added);
				}
			}
			// Add and Remove are passed on per variant by the hooks; Move and Reset are passed on
			// unchanged here. A Reset carries no items, so it only reaches this event.
			if (argEventArgs.Action == NotifyCollectionChangedAction.Move || argEventArgs.Action == NotifyCollectionChangedAction.Reset)
			{
				VariantsInCollectionChanged?.Invoke(this, argEventArgs);
			}
		}

		/// <summary>A property of a variant of this collection changed: refilter it and keep the sort.</summary>
		protected virtual void v_PropertyChanged(object argSender, string argPropertyName, object argOldVal, object argNewVal)
		{
			if (!(argSender is IVariant variant))
			{
				return;
			}
			// While sorting is suspended the change is only stored; stats, filtering and sorting
			// wait for ResumeSort.
			if (SuspendedSort)
			{
				VariantPropertyChangeStore.Add(variant, argPropertyName, argOldVal, argNewVal);
				return;
			}
			m_statsEngine?.UpdateVariantSearchStatsOnPropertyChangedAsync(this, variant, argPropertyName, argOldVal, argNewVal, variant.GetMetadataSnapshot());
			// With no criteria and no global filter every variant already passes, so filtering
			// again is skipped.
			if (HasSomeToSearch() || SearchManager.IsAnyGlobalFilterEnabled())
			{
				Filter(variant);
			}
			// The manager may move the variant's stack to keep the current sort.
			UpdateCurrentSortAfterVariantPropertyChanged(variant, argPropertyName);
		}

		/// <summary>Variant property changes held back while sorting is suspended.</summary>
		[NotNull]
		protected VariantPropertyChangeStore VariantPropertyChangeStore { get; } = new VariantPropertyChangeStore();

		protected void UpdateCurrentSortAfterVariantPropertyChanged(IVariant argVariant, string argPropertyName)
		{
			if (argVariant?.Image is IInternalImage image)
			{
				Stack stack;
				lock (m_stackByImage)
				{
					// A variant of an image that is not in the collection finds no stack and moves
					// nothing.
					m_stackByImage.TryGetValue(image, out stack);
				}
				if (stack != null)
				{
					m_stacksImagesVariantsManager.MoveStacksIfNeeded(new[] { stack });
				}
			}
		}

		public virtual IReadOnlyList<IVariant> GetAllVariants()
		{
			// The manager's order, which is the collection's order.
			return m_stacksImagesVariantsManager.GetAllVariants();
		}

		/// <summary>The ids of the collection's variants grouped by image, known before the variants are loaded.</summary>
		protected IIdsStore IdsStore { get; set; } = new IdsStore();

		public IEnumerable<IGrouping<long, IVariantSimplePersistencyData>> VariantIdsGroupedByImageId => IdsStore.VariantIdsGroupedByImageId;

		public IEnumerable<long> VariantIds => IdsStore.VariantIds;

		public void SetVariantIds(IList<IVariantSimplePersistencyData> argVariantDataList)
		{
			// Null is stored as an empty list.
			IdsStore.Set(argVariantDataList ?? new List<IVariantSimplePersistencyData>());
		}

		public bool RequestPriorityVariants(IEnumerable<long> VariantIds)
		{
			// Null becomes an empty request.
			var ids = VariantIds?.ToArray() ?? new long[0];
			lock (m_priorityVariantsLock)
			{
				// Order matters: [1, 2] followed by [2, 1] is a change and returns true; the same
				// sequence again returns false.
				if (m_priorityVariants.SequenceEqual(ids))
				{
					return false;
				}
				m_priorityVariants = ids;
			}
			return true;
		}

		public long[] GetPriorityVariants()
		{
			lock (m_priorityVariantsLock)
			{
				// A copy, so callers cannot change the stored request.
				return m_priorityVariants.ToArray();
			}
		}

		public IImmutableList<IVariant> CompareVariants
		{
			get => m_compareVariants;
			set
			{
				// The change is raised on every assignment, even of the same list.
				m_compareVariants = value ?? ImmutableList<IVariant>.Empty;
				OnPropertyChanged(nameof(CompareVariants), false);
			}
		}

		/// <summary>Variant ids of the stored compare set, until their variants are loaded.</summary>
		protected IEnumerable<long> InitialCompareVariantIds { get; set; }

		/// <summary>Variant ids of the stored selection, until their variants are loaded.</summary>
		protected IEnumerable<long> SelectedVariantIds { get; set; }

		public long PrimaryVariantDatabaseID { get; set; }

		#endregion

		#region IVariantsCollection

		public virtual bool CanModifyContents => false;

		public bool CanReceiveDroppedExternalImageFiles => CanModifyContents;

		/// <summary>
		/// False for a null list, a null item or a variant of another document; an empty list
		/// passes, since All is true on no items.
		/// </summary>
		public bool CanAddVariants(IEnumerable<IVariant> argVariants)
		{
			return argVariants != null && CanModifyContents && argVariants.All(v => v?.Document == IDocument);
		}

		public virtual bool CanDropVariantsInside(IEnumerable<IVariant> argVariants)
		{
			return CanAddVariants(argVariants);
		}

		public bool CanDragVariantsOutside => true;

		public bool CanRemoveVariants(IEnumerable<IVariant> argVariants)
		{
			// Decided on the distinct images of the variants, as removal works on whole images.
			return argVariants != null && CanRemoveImagesCore(argVariants.Select(v => v.Image).Distinct());
		}

		public virtual bool CanCopyVariants => true;

		/// <summary>Adds the images of the variants (an image based collection holds whole images).</summary>
		public virtual void AddVariants(IEnumerable<IVariant> argVariants)
		{
			if (!CanAddVariants(argVariants))
			{
				throw new InvalidOperationException("Cannot add variants to " + Name);
			}
			// Whole images are added, so every variant of those images joins, while VariantsAdded
			// carries only the variants that were asked for.
			var images = argVariants.Select(v => v.Image).OfType<IInternalImage>().Distinct().ToList();
			if (!CanAddImagesCore(images))
			{
				throw new InvalidOperationException("Cannot add images to " + Name);
			}
			AddImagesCore(images, false);
			VariantsAdded?.Invoke(this, argVariants);
		}

		public virtual void RemoveVariants(IEnumerable<IVariant> argVariants)
		{
			if (!CanRemoveVariants(argVariants))
			{
				throw new InvalidOperationException("Cannot remove variants from " + Name);
			}
			// Whole images go, so other variants of those images leave the collection too.
			RemoveImagesCore(argVariants.Select(v => v.Image).OfType<IInternalImage>().Distinct().ToList());
			VariantsRemoved?.Invoke(this, argVariants);
		}

		/// <summary>
		/// Deletes the variants as the token says: the images whose every variant goes are deleted
		/// through the document (from disk or to the trash); the others lose those variants from this
		/// collection.
		/// </summary>
		public virtual void DeleteVariants(IEnumerable<IVariant> argVariants, IVariantDeletionMessageHandler argMessageHandler, IDeletionProcessToken argHandlerToken,
			SilentModeOptions argSilentMode = SilentModeOptions.None,
			Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted = null)
		{
			// Nothing happens for null or no variants, or when the handler does not confirm.
			var variants = argVariants?.ToList() ?? new List<IVariant>();
			if (variants.Count == 0)
			{
				return;
			}
			if (argMessageHandler != null && !argMessageHandler.ConfirmVariantsDeletion(variants, argHandlerToken))
			{
				return;
			}

			// An image counts as whole when every one of its variants is in the request: with
			// image X holding v1 and v2 and image Y holding w1 and w2, deleting v1, v2 and w1
			// sends X to the document and leaves w1 partial.
			var wholeImages = variants.GroupBy(v => v.Image)
				.Where(g => g.Key != null && g.Key.Variants.All(v => g.Contains(v)))
				.Select(g => g.Key).ToList();
			if (wholeImages.Count > 0)
			{
				// Without a token the least dangerous method is picked automatically; deletion
				// from disk is asked for only when the token says DeleteFromDisk.
				var method = argHandlerToken?.HowToSelectDeletionMethod ?? DeletionMethodSelectionOptions.PickLeastDangerousMethodAutomatically;
				IDocument.DeleteImages(wholeImages, this, argMessageHandler, argHandlerToken, method == DeletionMethodSelectionOptions.DeleteFromDisk, true,
					null, argSilentMode, argOnDeletionCompleted);
			}

			// Partial variants leave only this collection's loaded state through OnVariantRemoved;
			// their images stay.
			var partial = variants.Where(v => !wholeImages.Contains(v.Image)).ToList();
			foreach (var variant in partial)
			{
				OnVariantRemoved(variant);
			}
			if (partial.Count > 0)
			{
				VariantsRemoved?.Invoke(this, partial);
			}
		}

		#endregion

		#region Search and filter

		public ISearchCriteria SearchCriteria { get; private set; }

		public ISearchCriteria FiltersCriteria { get; private set; }

		public virtual ISearchCriteria SmartCriteria => null;

		public bool IsFiltered
		{
			get
			{
				lock (m_filteredOutVariants)
				{
					// False when nothing is filtered out, which includes an empty collection and
					// one where every variant passes.
					return m_filteredOutVariants.Count > 0;
				}
			}
		}

		public SearchProviderStats SearchStats { get; }

		/// <summary>
		/// FilterInternal sets it; nothing in this class clears it.
		/// </summary>
		public bool FilteringChangedFlag { get; set; }

		public event EventHandler LoadedFromDatabaseChanged;

		public bool LoadedFromDatabase
		{
			get => m_loadedFromDatabase;
			set
			{
				if (m_loadedFromDatabase == value)
				{
					return;
				}
				m_loadedFromDatabase = value;
				// The event is raised before the property changes, and Loaded is raised with
				// LoadedFromDatabase because it mirrors it.
				LoadedFromDatabaseChanged?.Invoke(this, EventArgs.Empty);
				OnPropertyChanged(nameof(LoadedFromDatabase), false);
				OnPropertyChanged(nameof(Loaded), false);
			}
		}

		/// <summary>Whether any search or filter criteria apply.</summary>
		protected virtual bool HasSomeToSearch()
		{
			// Only enabled and valid criteria count; a missing criteria object counts as none.
			return (SearchCriteria != null && SearchCriteria.EnabledAndValid) || (FiltersCriteria != null && FiltersCriteria.EnabledAndValid);
		}

		public virtual void Filter()
		{
			FilterInternal();
		}

		public void Search(ISearchCriteria argSearch)
		{
			// Null gives empty search criteria, and the result set is always computed again.
			SearchCriteria = argSearch ?? new SearchCriteria(false);
			OnPropertyChanged(nameof(SearchCriteria), true);
			FilterInternal();
		}

		public void ResetSearch()
		{
			// Both the search and the filter are replaced with empty ones before one full
			// refilter.
			SearchCriteria = new SearchCriteria(false);
			FiltersCriteria = new SearchCriteria(true);
			OnPropertyChanged(nameof(SearchCriteria), true);
			OnPropertyChanged(nameof(FiltersCriteria), true);
			FilterInternal();
		}

		public void ToggleFilter(FilterCategoryType category, object value)
		{
			// The filter is toggled on the collection's criteria by SearchManager and the result
			// set computed again.
			SearchManager.ToggleFilter(this, category, value);
			FilterInternal();
		}

		public void GetStatsForCategoryAsync(FilterCategoryType argCategoryType)
		{
			m_statsEngine?.GetStatsForCategoryForCollection(this, argCategoryType);
		}

		/// <summary>Computes the result set of every loaded variant again.</summary>
		protected void FilterInternal()
		{
			// A snapshot of every loaded variant, in collection order.
			var all = GetAllVariants().ToList();
			List<IVariant> passing;
			if (HasSomeToSearch() || SearchManager.IsAnyGlobalFilterEnabled())
			{
				// The search reads every variant of the stacks' images; only this collection's own
				// variants make its result set.
				var members = new HashSet<IVariant>(all);
				// The search can return variants outside this collection, so its result is cut to
				// the snapshot: with a, b, c loaded and a, c, x returned, a and c pass and b is
				// filtered out.
				passing = SearchManager.Search(this, out _, CancellationToken.None).Where(members.Contains).ToList();
			}
			else
			{
				// With no criteria everything passes.
				passing = all;
			}
			var passingSet = new HashSet<IVariant>(passing);
			// Both sets are rebuilt under one lock, so readers never see a variant in neither or
			// both.
			lock (m_filteredOutVariants)
			{
				m_filteredOutVariants.Clear();
				foreach (var variant in all.Where(v => !passingSet.Contains(v)))
				{
					m_filteredOutVariants.Add(variant);
				}
				ClearFilteredIn();
				foreach (var variant in passing)
				{
					AddFilteredIn(variant);
				}
			}
			// Runs after the lock is released; the filtered stacks lock is taken before the
			// variants lock elsewhere, so taking it inside would reverse that order.
			RebuildFilteredStacks();
			FilteringChangedFlag = true;
			OnPropertyChanged(nameof(IsFiltered), false);
			OnPropertyChanged(nameof(FilteredVariantCount), false);
			OnPropertyChanged("FilteredResultSet", false);
		}

		/// <summary>Applies the criteria to the variants of one image.</summary>
		protected virtual void Filter(IImage argImg)
		{
			if (argImg == null)
			{
				return;
			}
			// Every variant the image lists is filtered, read from a copy.
			foreach (var variant in argImg.Variants.ToList())
			{
				Filter(variant);
			}
		}

		/// <summary>Applies the criteria to one variant and puts it in or out of the result set.</summary>
		protected virtual void Filter(IVariant argVariant)
		{
			if (argVariant == null)
			{
				return;
			}
			// With no criteria and no global filter a variant passes without asking SearchManager.
			var passes = !(HasSomeToSearch() || SearchManager.IsAnyGlobalFilterEnabled()) || SearchManager.Filter(this, argVariant).Any();
			bool changed;
			lock (m_filteredOutVariants)
			{
				if (passes)
				{
					// changed records whether either set really changed, so a variant already on
					// the right side raises nothing.
					changed = m_filteredOutVariants.Remove(argVariant);
					changed |= AddFilteredIn(argVariant);
				}
				else
				{
					changed = m_filteredOutVariants.Add(argVariant);
					changed |= RemoveFilteredIn(argVariant);
				}
			}
			// The variant's stack may enter or leave FilteredStacks; this runs after the variants
			// lock is released, keeping the lock order of FilterInternal.
			if (argVariant.Image is IInternalImage image)
			{
				Stack stack;
				lock (m_stackByImage)
				{
					m_stackByImage.TryGetValue(image, out stack);
				}
				if (stack != null)
				{
					UpdateFilteredStack(stack);
				}
			}
			if (changed)
			{
				OnPropertyChanged(nameof(FilteredVariantCount), false);
			}
		}

		public virtual bool IsVariantFilteredOut(IVariant argVariant)
		{
			lock (m_filteredOutVariants)
			{
				// Only the out set is checked, so a variant that never went through filtering
				// counts as not filtered out.
				return m_filteredOutVariants.Contains(argVariant);
			}
		}

		public bool IsVariantVisible(IVariant argVariant)
		{
			return IsVariantVisible(argVariant, this);
		}

		/// <summary>
		/// A variant shows when it is not filtered out and its stack is expanded, or it is the first
		/// of its image's variants that is not filtered out.
		/// </summary>
		public static bool IsVariantVisible(IVariant argVariant, ISimpleCollection argCollection)
		{
			// A filtered-out variant, a missing collection or a variant without an image is never
			// visible.
			if (argVariant == null || argCollection == null || argCollection.IsVariantFilteredOut(argVariant))
			{
				return false;
			}
			var image = argVariant.Image;
			if (image == null)
			{
				return false;
			}
			// The stack is found by a linear search over the collection's stacks; an expanded
			// stack shows all of its filtered-in variants.
			var stack = (argCollection as ICollection)?.Stacks.FirstOrDefault(s => ReferenceEquals(s.Image, image));
			if (stack != null && stack.Expanded)
			{
				return true;
			}
			// A collapsed or missing stack shows one variant: with v1 filtered out and v2, v3
			// passing, only v2 is visible.
			return ReferenceEquals(image.Variants.FirstOrDefault(v => !argCollection.IsVariantFilteredOut(v)), argVariant);
		}

		public virtual long FilteredVariantCount
		{
			get
			{
				lock (m_filteredOutVariants)
				{
					// Read under the lock that guards the result set.
					return m_unorderedFilteredVariants.Count;
				}
			}
		}

		public IP1ReadOnlyObservableCollection<IImagesStack> FilteredStacks => m_filteredStacks;

		public INotifyCollectionChanged UnorderedFilteredVariantsSet => m_unorderedFilteredVariants;

		/// <summary>The variants in the result set, in the collection's order.</summary>
		public IEnumerable<IVariant> GetAllFilteredVariants()
		{
			// Collection order, not the order the result set was filled in; variants never
			// filtered are included.
			return GetAllVariants().Where(v => !IsVariantFilteredOut(v)).ToList();
		}

		public virtual IEnumerable<IVariant> GetAllFilteredAndVisibleVariants()
		{
			return GetAllFilteredVariants().Where(v => IsVariantVisible(v)).ToList();
		}

		// The three helpers below run under the lock of m_filteredOutVariants.
		private bool AddFilteredIn(IVariant argVariant)
		{
			// A duplicate is refused, so the observable list never holds a variant twice.
			if (!m_filteredInVariants.Add(argVariant))
			{
				return false;
			}
			m_unorderedFilteredVariants.Add(argVariant);
			return true;
		}

		private bool RemoveFilteredIn(IVariant argVariant)
		{
			if (!m_filteredInVariants.Remove(argVariant))
			{
				return false;
			}
			m_unorderedFilteredVariants.Remove(argVariant);
			return true;
		}

		private void ClearFilteredIn()
		{
			m_filteredInVariants.Clear();
			m_unorderedFilteredVariants.Clear();
		}

		private void RebuildFilteredStacks()
		{
			// Cleared and refilled in the manager's stack order, under the filtered stacks' write
			// lock.
			lock (m_filteredStacks.WriteLock)
			{
				m_filteredStacks.Clear();
				foreach (var stack in m_stacksImagesVariantsManager.Stacks.ToList())
				{
					if (StackHasFilteredVariants(stack))
					{
						m_filteredStacks.Add(stack);
					}
				}
			}
		}

		private void UpdateFilteredStack(Stack argStack)
		{
			lock (m_filteredStacks.WriteLock)
			{
				// Counts the filtered stacks that come before argStack in the manager's order:
				// with stacks S1..S4 and S1, S4 filtered in, S3 goes in at 1, giving S1, S3, S4.
				var contained = m_filteredStacks.Contains(argStack);
				var shouldContain = StackHasFilteredVariants(argStack);
				if (shouldContain && !contained)
				{
					var index = 0;
					foreach (var stack in m_stacksImagesVariantsManager.Stacks)
					{
						if (ReferenceEquals(stack, argStack))
						{
							break;
						}
						if (m_filteredStacks.Contains(stack))
						{
							index++;
						}
					}
					// Min keeps the index within the list when a count is off.
					m_filteredStacks.Insert(Math.Min(index, m_filteredStacks.Count), argStack);
				}
				else if (!shouldContain && contained)
				{
					m_filteredStacks.Remove(argStack);
				}
			}
		}

		private void RemoveFilteredStack(Stack argStack)
		{
			lock (m_filteredStacks.WriteLock)
			{
				// Removing a stack that is not there changes nothing.
				m_filteredStacks.Remove(argStack);
			}
		}

		private bool StackHasFilteredVariants(Stack argStack)
		{
			var image = argStack.Image;
			if (image == null)
			{
				return false;
			}
			// Taken while the filtered stacks lock may already be held; this is the order used
			// throughout: filtered stacks, then variants.
			lock (m_filteredOutVariants)
			{
				return image.Variants.Any(v => m_filteredInVariants.Contains(v));
			}
		}

		#endregion

		#region Selection

		public SelectedVariantCollection SelectedVariants { get; }

		public IVariant PrimaryVariant
		{
			// The primary variant is the selection's current item, read and written through it.
			get => SelectedVariants.Current;
			set => SelectedVariants.Current = value;
		}

		#endregion

		#region Sorting

		public virtual SortedOrder SortedOrder
		{
			// Sorting lives in the manager; its change comes back as SortedOrder and SortAscending
			// through StacksManagerOnPropertyChanged.
			get => m_stacksImagesVariantsManager.SortingCriterion;
			set => m_stacksImagesVariantsManager.SortingCriterion = value;
		}

		public bool SortAscending
		{
			get => m_stacksImagesVariantsManager.SortAscending;
			set => m_stacksImagesVariantsManager.SortAscending = value;
		}

		/// <summary>
		/// True when any stack has a manual index set.
		/// </summary>
		public bool HasManualSortDefined => m_stacksImagesVariantsManager.Stacks.Any(s => s.ManualSortIndex != Stack.ManualSortUnsetIndex);

		public bool SuspendedSort => Volatile.Read(ref m_suspendSortCount) > 0;

		public void SuspendSort()
		{
			// Calls nest; each needs its own ResumeSort.
			Interlocked.Increment(ref m_suspendSortCount);
		}

		/// <summary>Ends one suspension; the last one replays the held back property changes.</summary>
		public void ResumeSort()
		{
			// Two suspends and one resume leave 1 and return; the second resume reaches 0 and
			// replays.
			if (Interlocked.Decrement(ref m_suspendSortCount) > 0)
			{
				return;
			}
			// Resets to 0 so that a resume without a suspend cannot leave the count negative and
			// sorting suspended for good.
			Interlocked.Exchange(ref m_suspendSortCount, 0);
			// The store is copied and cleared first, so the replayed calls, now not suspended, run
			// the full path of stats, filtering and sorting.
			var changes = VariantPropertyChangeStore.ToList();
			VariantPropertyChangeStore.Clear();
			foreach (var change in changes)
			{
				foreach (var property in change.Value)
				{
					v_PropertyChanged(change.Key, property.Key, property.Value.OldValue, property.Value.NewValue);
				}
			}
			// A final pass lets the manager move any stack the replayed changes left out of place.
			m_stacksImagesVariantsManager.MoveStacksIfNeeded();
		}

		public virtual bool Sort(SortedOrder sortOrder)
		{
			// Always returns true and marks the collection dirty.
			m_stacksImagesVariantsManager.Sort(sortOrder, false);
			IsDirty = true;
			return true;
		}

		public void RevertSort()
		{
			m_stacksImagesVariantsManager.RevertSort();
			IsDirty = true;
		}

		public virtual void ManualSortStacks(IEnumerable<IImagesStack> argStacks, IImagesStack argReference, bool argBefore = false)
		{
			// Items that are not Stack throw InvalidCastException in the casts.
			m_stacksImagesVariantsManager.ManualSortStacks(argStacks.Cast<Stack>().ToArray(), (Stack)argReference, argBefore);
			IsDirty = true;
		}

		public virtual void ManualSortStacks(IEnumerable<IImagesStack> argStacks, SortedOrder argOrder, bool argAscending = true)
		{
			m_stacksImagesVariantsManager.ManualSortStacks(argStacks, argOrder, argAscending);
			IsDirty = true;
		}

		#endregion

		#region Loading

		/// <summary>
		/// Same value as LoadedFromDatabase.
		/// </summary>
		public bool Loaded => LoadedFromDatabase;

		public bool IsLoading => Volatile.Read(ref m_loadingTokenCount) > 0;

		/// <summary>
		/// Set only after a fill that was not canceled.
		/// </summary>
		public bool CollectionHasBeenLoadedAtLeastOnce { get; private set; }

		public bool IsContentsPopulateRequested => Volatile.Read(ref m_populateRequestCount) > 0;

		/// <summary>Asks for the content; the first request starts the fill, the last release cancels it.</summary>
		public IDisposable RequestPopulateContents()
		{
			// Only the first of overlapping requests starts a fill: two requests start one fill,
			// and disposing both tokens then cancels it.
			if (Interlocked.Increment(ref m_populateRequestCount) == 1)
			{
				CollectionFillRequested();
				FillCollection();
			}
			// ActionOnDispose runs once, so disposing a token twice does not decrement twice.
			return new ActionOnDispose(() =>
			{
				if (Interlocked.Decrement(ref m_populateRequestCount) == 0)
				{
					CollectionFillCancelling();
					// The source is taken out as it is canceled, so a later request starts a new
					// one.
					Interlocked.Exchange(ref m_fillCancellation, null)?.Cancel();
				}
			});
		}

		public IDisposable GetLoadingStateToken()
		{
			// The event is raised only on the changes between zero and non-zero.
			if (Interlocked.Increment(ref m_loadingTokenCount) == 1)
			{
				OnPropertyChanged(nameof(IsLoading), false);
			}
			return new ActionOnDispose(() =>
			{
				if (Interlocked.Decrement(ref m_loadingTokenCount) == 0)
				{
					OnPropertyChanged(nameof(IsLoading), false);
				}
			});
		}

		/// <summary>
		/// Hooks run before the fill is scheduled and before it is canceled.
		/// </summary>
		protected virtual void CollectionFillRequested()
		{
		}

		protected virtual void CollectionFillCancelling()
		{
		}

		/// <summary>Schedules the fill of this collection on the document's filling thread.</summary>
		protected void FillCollection()
		{
			// Without an internal document nothing is scheduled.
			if (InternalDocument == null)
			{
				return;
			}
			var cancellation = new CancellationTokenSource();
			// The previous source is canceled, so only the latest scheduled fill keeps a live
			// token.
			Interlocked.Exchange(ref m_fillCancellation, cancellation)?.Cancel();
			InternalDocument.ScheduleCollectionFill(this, cancellation.Token);
		}

		/// <summary>Runs the fill on the filling thread.</summary>
		internal void FillCollection(CancellationToken argCancellationToken)
		{
			// IsLoading stays true for the length of the fill, even when it throws.
			using (GetLoadingStateToken())
			{
				FillCollectionImpl(argCancellationToken);
			}
			// A canceled fill neither sets the flag nor refilters; a finished one computes the
			// result set once for everything loaded.
			if (!argCancellationToken.IsCancellationRequested)
			{
				CollectionHasBeenLoadedAtLeastOnce = true;
				FilterInternal();
			}
		}

		/// <summary>
		/// Loads the stored content of this collection through the document, once: a collection
		/// loaded from the database (or with nothing stored) only runs its own filling.
		/// </summary>
		protected virtual void FillCollectionImpl(CancellationToken argCancellationToken)
		{
			// Content is loaded at most once until ClearContent sets LoadedFromDatabase back to
			// false.
			if (argCancellationToken.IsCancellationRequested || LoadedFromDatabase)
			{
				return;
			}
			// The priority variants go first to the document's loader, as a copy.
			InternalDocument?.LoadContentForCollection(this, GetPriorityVariants().ToList(), argCancellationToken);
		}

		/// <summary>
		/// Drops all the loaded content (stacks, images and the derived state) so that it can be
		/// loaded again: nothing is removed from the database and the counts start again from zero.
		/// </summary>
		protected virtual void ClearContent()
		{
			List<KeyValuePair<IInternalImage, Stack>> loaded;
			lock (m_stackByImage)
			{
				// The map is copied and cleared under its lock; handlers are detached outside it.
				loaded = m_stackByImage.ToList();
				m_stackByImage.Clear();
			}
			foreach (var pair in loaded)
			{
				DetachImage(pair.Key, pair.Value);
			}
			// Both the manager's stacks and its trashed stacks are cleared.
			m_stacksImagesVariantsManager.ClearStacks();
			m_stacksImagesVariantsManager.ClearTrashedStacks();
			lock (m_filteredOutVariants)
			{
				m_filteredOutVariants.Clear();
				ClearFilteredIn();
			}
			RebuildFilteredStacks();
			// Rebuilt from the now empty maps, so both totals restart at 0; the selection, ids
			// store and variant links are left as they are.
			CounterObject = GetSimpleCounter();
			OnPropertyChanged(nameof(TotalNumberOfImages), false);
			OnPropertyChanged(nameof(TotalNumberOfVariants), false);
			OnPropertyChanged(nameof(FilteredVariantCount), false);
			// Set last, so the next fill loads the content again.
			LoadedFromDatabase = false;
		}

		/// <summary>Stops following an image and disposes its stack.</summary>
		private void DetachImage(IInternalImage argImage, Stack argStack)
		{
			// Every handler AddImageCore attached is removed before the stack is disposed.
			argImage.Variants.CollectionChanged -= Variants_CollectionChanged;
			foreach (var variant in argImage.Variants.ToList())
			{
				variant.PropertyChangedOldNewVal -= v_PropertyChanged;
			}
			argStack.PropertyChanged -= StackOnPropertyChanged;
			argStack.Dispose();
		}

		#endregion

		#region Keywords

		/// <summary>Adds the keywords of the collection's variants to the document's keyword library, in the background.</summary>
		public void AddKeywordsToLibraryAsync()
		{
			var cancellation = new CancellationTokenSource();
			// A newer call cancels the previous task.
			Interlocked.Exchange(ref m_addKeywordsCancellation, cancellation)?.Cancel();
			// The variants are read on the calling thread; only the library calls run in the
			// background.
			var variants = GetAllVariants().ToList();
			var library = IDocument?.KeywordLibrary;
			// Without a library nothing is started, though the new source stays stored.
			if (library == null)
			{
				return;
			}
			Task.Run(() =>
			{
				foreach (var variant in variants)
				{
					// Checked before each variant, so cancellation stops the task between two
					// variants; the token also stops a task that has not started yet.
					if (cancellation.IsCancellationRequested)
					{
						return;
					}
					library.AddKeywords(variant.Keywords);
				}
			}, cancellation.Token);
		}

		public void CancelAddKeywordsToLibrary()
		{
			// The source is taken out, so a second call cancels nothing.
			Interlocked.Exchange(ref m_addKeywordsCancellation, null)?.Cancel();
		}

		#endregion

		#region Persistency

		/// <summary>Takes the stored state of the collection; false when the data is not this collection's.</summary>
		public virtual bool SetCollectionPersistencyData(IPersistencyCollectionData argData)
		{
			if (argData == null)
			{
				// Null data changes nothing.
				return false;
			}
			DatabaseID = argData.DatabaseID;
			DateCreated = argData.DateCreated;
			DateModified = argData.DateModified;
			ContentModifiedDate = argData.ContentModifiedDate;
			// An empty UUID or empty name keeps the current value; the name goes to the field, so
			// no Name change is raised.
			if (argData.UUID != Guid.Empty)
			{
				UUID = argData.UUID;
			}
			if (!string.IsNullOrEmpty(argData.CollectionName))
			{
				m_name = argData.CollectionName;
			}
			m_collapsed = argData.Collapsed;
			// Sorting is set on the manager, which then raises its sorting property.
			m_stacksImagesVariantsManager.SortingCriterion = argData.SortOrder;
			m_stacksImagesVariantsManager.SortAscending = argData.SortAscending;
			PrimaryVariantDatabaseID = argData.PrimaryVariant;
			SelectedVariantIds = argData.SelectedVariantsIds?.ToList();
			InitialCompareVariantIds = argData.CompareVariantsIds?.ToList();
			if (!string.IsNullOrEmpty(argData.SearchString))
			{
				// Text that SearchManager cannot read keeps the current criteria.
				SearchCriteria = SearchManager.Deserialize(argData.SearchString, false) ?? SearchCriteria;
			}
			if (!string.IsNullOrEmpty(argData.FilterCriteria))
			{
				FiltersCriteria = SearchManager.Deserialize(argData.FilterCriteria, true) ?? FiltersCriteria;
			}
			if (argData.VariantLinks != null)
			{
				lock (m_variantLinksLockMe)
				{
					// The stored link ids replace the old set only when the data has links.
					m_variantLinksFromDB = new HashSet<long>(argData.VariantLinks.Select(l => l.VariantId));
				}
			}
			if (argData.CollectionCounts != null)
			{
				// Stored counts install predicted counters ahead of loading.
				ChangeCounterBasedOnCollectionData(argData.CollectionCounts);
			}
			// The stored state is what the database holds, so the collection is not dirty
			// afterwards.
			IsDirty = false;
			return true;
		}

		/// <summary>The state of the collection to store.</summary>
		protected virtual IPersistencyCollectionData GetCollectionPersistencyData()
		{
			// Index is the position in the parent (0 without one); SelectedInDocumentPK is set
			// only while the collection is selected; PrimaryVariant is -1 without one. Variant
			// links and counts are not written here.
			var data = new DatabaseCollectionData
			{
				DatabaseID = DatabaseID,
				DateCreated = DateCreated,
				DateModified = DateModified,
				ContentModifiedDate = ContentModifiedDate,
				UUID = UUID,
				CollectionName = Name,
				Collapsed = Collapsed,
				SortOrder = SortedOrder,
				SortAscending = SortAscending,
				Index = (ParentCollection as Collection)?.m_collections.IndexOf(this) ?? 0,
				ParentCollection = ParentCollection as IPersistencyCollection,
				ParentCollectionPK = (ParentCollection as Collection)?.DatabaseID,
				ProjectPK = (Project as Collection)?.DatabaseID,
				CollectionDocumentPK = PersistentDocument.DatabaseID,
				SelectedInDocumentPK = IsSelectedCollection ? PersistentDocument.DatabaseID : (long?)null,
				PrimaryVariant = PrimaryVariant?.PersistentId ?? -1,
				SelectedVariantsIds = SelectedVariants.Select(v => v.PersistentId).ToList(),
				CompareVariantsIds = CompareVariants.Select(v => v.PersistentId).ToList(),
				SearchString = SearchManager.Serialize(SearchCriteria),
				FilterCriteria = SearchManager.Serialize(FiltersCriteria),
			};
			return data;
		}

		IPersistencyCollectionData IPersistencyCollection.GetCollectionPersistencyData() => GetCollectionPersistencyData();

		/// <summary>
		/// Passes on the current dirty flag.
		/// </summary>
		bool IPersistencyCollection.IsDirty => IsDirty;

		#endregion

		#region Disposal

		protected override void ReleaseManagedResources()
		{
			// Background keyword and fill work is canceled before the content goes.
			CancelAddKeywordsToLibrary();
			Interlocked.Exchange(ref m_fillCancellation, null)?.Cancel();
			// Every stack is detached and disposed under the map lock.
			lock (m_stackByImage)
			{
				foreach (var pair in m_stackByImage.ToList())
				{
					DetachImage(pair.Key, pair.Value);
				}
				m_stackByImage.Clear();
			}
			// The manager and selection lose their handlers before they are disposed; child
			// collections are not disposed here.
			m_stacksImagesVariantsManager.PropertyChanged -= StacksManagerOnPropertyChanged;
			m_stacksImagesVariantsManager.Dispose();
			SelectedVariants.PropertyChanged -= SelectedVariantsOnPropertyChanged;
			SelectedVariants.Dispose();
			SearchStats?.Dispose();
			base.ReleaseManagedResources();
		}

		/// <summary>Runs an action once, when disposed.</summary>
		private sealed class ActionOnDispose : IDisposable
		{
			private Action m_action;

			public ActionOnDispose(Action argAction)
			{
				m_action = argAction;
			}

			public void Dispose()
			{
				// The action is swapped out before it runs, so of concurrent or repeated Dispose
				// calls only one runs it.
				Interlocked.Exchange(ref m_action, null)?.Invoke();
			}
		}

		#endregion
	}
}
