/*
 * Represents a catalog folder as a collection bound to a FolderLocation, with its child folder
 * collections kept in name order. An ImageAndVariantIdStore records the images and variants that
 * belong to the folder itself, and a ReferencedFolderCollectionCounter uses that store, the
 * children and a location test to raise the total-count property changes. When the document's
 * ShowContentsOfSubfolders setting is on, images added, loaded or removed in a folder are passed
 * up through each CatalogFolderCollection ancestor, and manual sorting is refused while subfolders
 * exist. Two collections for the same path are merged by moving ids, images and children into one
 * of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections.Counters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using static ALLATO.Framework.Log;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	[DebuggerDisplay("{AbsoluteFileSystemPath} Images: {TotalNumberOfImages}")]
	internal sealed class CatalogFolderCollection : LocationDrivenCollectionBase, ICatalogReferenceFolderCollection, ICatalogFolderCollection, ILocationBasedCollection, ICollection, IPropertySet, IReadOnlyPropertySet, INotifyPropertyChanged, IUndo, IDisposableEx, IDisposable, ICollectionsCollection, ICollectionsProvider, IDocumentProvider, IPopulatableSearchProvider, ISearchProvider, ISimpleCollection, IVariantsCollection, IImagesProvider, IEditableObservablePathProvider, IEditablePathProvider, IPathProvider, IDisplayNameProvider, IObservablePathProvider, ICatalogCollection
	{
		/// <summary>
		/// A new Guid is made for each instance and is not read from persisted data, so two objects
		/// for the same folder have different Ids.
		/// </summary>
		public Guid Id { get; } = Guid.NewGuid();

		private readonly IErrorWhenManuallySorting m_manuallySortingError;

		[NotNull]
		private readonly ICatalogFolderCollectionPropertiesProvider m_imageRelatedDataProvider;

		private bool m_addedByUser;

		/// <summary>
		/// Ids of the images and variants recorded as this folder's own. OnImageLocationChanged and
		/// RemoveImagesOriginatingFromSubfolders test membership here to tell own images from
		/// images pulled up from subfolders.
		/// </summary>
		private readonly ImageAndVariantIdStore m_imageAndVariantIdStore;

		internal CatalogFolderCollection([CanBeNull] FolderLocation argFolderLocation, [NotNull] IPersistentDocument argDocument, bool argAddedByUser, [CanBeNull] ISearchCriteria argInitialSearch, [CanBeNull] ISearchCriteria argInitialFilter, [NotNull] IFileSystem argFileSystem, [NotNull] IBriviVelDocumentSearchStatsEngine argStatsEngine, [NotNull] IErrorWhenManuallySorting argManuallySortingError, [NotNull] ICatalogFolderCollectionPropertiesProvider argImageRelatedDataProvider)
			: base(null, argFolderLocation, argDocument, false, argInitialSearch, argInitialFilter, argFileSystem, argStatsEngine, argImageRelatedDataProvider, null)
		{
			m_imageRelatedDataProvider = argImageRelatedDataProvider;
			m_imageAndVariantIdStore = new ImageAndVariantIdStore();
			m_addedByUser = argAddedByUser;
			m_manuallySortingError = argManuallySortingError;
			IdsStore = new CatalogReferencedFoldersIdsStore(this);
			// InitializeCounter captures m_imageAndVariantIdStore, so both constructors assign the
			// store before calling it.
			InitializeCounter();
		}

		internal CatalogFolderCollection(IPersistencyCollectionData argCollectionData, FolderLocation argFolderLocation, IPersistentDocument argDocument, IFileSystem argFileSystem, IBriviVelDocumentSearchStatsEngine argStatsEngine, IErrorWhenManuallySorting argManuallySortingError, ICatalogFolderCollectionPropertiesProvider argImageRelatedDataProvider)
			: base(null, argFolderLocation, argDocument, false, null, null, argFileSystem, argStatsEngine, argImageRelatedDataProvider, null)
		{
			// Restores the persisted image and variant ids. AddedByUser becomes false when the
			// stored value is null.
			m_imageAndVariantIdStore = new ImageAndVariantIdStore(argCollectionData.ImageIds, argCollectionData.VariantIds);
			m_imageRelatedDataProvider = argImageRelatedDataProvider;
			m_addedByUser = argCollectionData.AddedByUser.GetValueOrDefault();
			m_manuallySortingError = argManuallySortingError;
			IdsStore = new CatalogReferencedFoldersIdsStore(this);
			InitializeCounter();
		}

		private void InitializeCounter()
		{
			// The two callbacks raise TotalNumberOfImages and TotalNumberOfVariants with the dirty
			// flag the counter passes in. The subfolder setting is given as a lambda, so the
			// counter reads the current value on each use and not a copy taken now.
			CounterObject = new ReferencedFolderCollectionCounter(Collections, delegate(bool setAsDirty)
			{
				OnPropertyChanged("TotalNumberOfImages", setAsDirty);
			}, delegate(bool setAsDirty)
			{
				OnPropertyChanged("TotalNumberOfVariants", setAsDirty);
			}, DoesImageBelongHereBasedOnLocation, () => ShouldShowContentsOfSubfolders, m_imageAndVariantIdStore);
		}

		long ICatalogFolderCollection.FolderLocationDatabaseID => FolderLocation.DatabaseId;

		public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
		{
			// The clone keeps AddedByUser, the search and filter criteria, the file system and
			// both providers. Its location and search engine come from the destination document,
			// which looks up or creates a FolderLocation for the same absolute path.
			return new CatalogFolderCollection(((BriviVelDocument)argDestinationDocument).GetOrCreateFolderLocation(AbsoluteFileSystemPath), (BriviVelDocument)argDestinationDocument, AddedByUser, SearchCriteria, FiltersCriteria, mFileSystem, ((BriviVelDocument)argDestinationDocument).SearchEngine, m_manuallySortingError, m_imageRelatedDataProvider);
		}

		protected override void ChangeCounterBasedOnCollectionData(ICollectionCountData argData)
		{
		}

		public bool AddedByUser
		{
			get
			{
				return m_addedByUser;
			}
			private set
			{
				if (m_addedByUser == value) {
					return;
				}
				// A real change marks the collection dirty and hands it back to the persistent
				// document through AddCollections. Inside this class the only callers,
				// IncludeInCatalog and InjectImage, set it to true.
				m_addedByUser = value;
				OnPropertyChanged("AddedByUser", true);
				IsDirty = true;
				PersistentDocument?.AddCollections(new CatalogFolderCollection[1]
				{
					this
				});
			}
		}

		public bool HasSubFolders()
		{
			return Collections.Any();
		}

		public bool ShouldShowContentsOfSubfolders => (IDocument as ICatalogDocument).ShowContentsOfSubfolders;

		internal void IncludeInCatalog()
		{
			AddedByUser = true;
		}

		protected override IPersistencyCollectionData GetCollectionPersistencyData()
		{
			IPersistencyCollectionData collectionPersistencyData = base.GetCollectionPersistencyData();
			collectionPersistencyData.AddedByUser = AddedByUser;
			return collectionPersistencyData;
		}

		public override void InsertLoadedImage(IPersistencyImage argImage, IStackDatabaseData argStackData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
		{
			// Images outside this folder's location are ignored. Properties already built for this
			// collection are cached in the provider. Properties built for another collection, or
			// missing ones, are replaced by properties looked up for this collection. The stack
			// data is not passed on: the base receives null.
			if (!DoesImageBelongHereBasedOnLocation(argImage as IInternalImage)) {
				return;
			}
			if (argImageCollectionProperties?.Collection == this) {
				m_imageRelatedDataProvider.CacheProperties(argImage, argImageCollectionProperties);
			}
			ImageCollectionProperties argImageCollectionProperties2 = ((argImageCollectionProperties?.Collection != this) ? m_imageRelatedDataProvider.GetImageCollectionProperties(argImage, this) : argImageCollectionProperties);
			base.InsertLoadedImage(argImage, null, argImageCollectionProperties2);
			// With subfolder contents shown, the image is also inserted into each ancestor through
			// InsertLoadedImageFromChild. This climbs until a parent is not a
			// CatalogFolderCollection.
			if (ShouldShowContentsOfSubfolders) {
				(ParentCollection as CatalogFolderCollection)?.InsertLoadedImageFromChild(argImage);
			}
		}

		/// <summary>
		/// No location check is made here, because the image comes from a descendant folder.
		/// Properties are always looked up for this collection. Throws NotSupportedException when
		/// subfolder contents are not shown.
		/// </summary>
		private void InsertLoadedImageFromChild(IPersistencyImage argImage)
		{
			if (!ShouldShowContentsOfSubfolders) {
				throw new NotSupportedException();
			}
			base.InsertLoadedImage(argImage, null, m_imageRelatedDataProvider.GetImageCollectionProperties(argImage, this));
			(ParentCollection as CatalogFolderCollection)?.InsertLoadedImageFromChild(argImage);
		}

		protected override void OnImageLocationChanged(object sender, EventArgs e)
		{
			IInternalImage internalImage = (IInternalImage)sender;
			// Removal needs two things: the image no longer lies in this folder's location, and
			// the id store contains it. Its cached properties are cleared before it is removed.
			if (!DoesImageBelongHereBasedOnLocation(internalImage) && m_imageAndVariantIdStore.ContainsImage(internalImage)) {
				m_imageRelatedDataProvider.ClearCache(internalImage);
				RemoveImagesCore(new IInternalImage[1]
				{
					internalImage
				});
			}
		}

		public override bool IsPersistable => true;

		public override bool CanModifyCollections => false;

		public override bool CanContainCollection(Type argCollectionType)
		{
			return false;
		}

		public override bool ShouldPersistStacks => false;

		protected override Stack CreateStackForImage(IInternalImage argImage, IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
		{
			return new StackThatHidesTrashedImage(this, argImage, argImageCollectionProperties);
		}

		internal void AddChildFolder(CatalogFolderCollection argCollection, bool isNewCollection, bool isBeingLoadedFromSource = false)
		{
			if (argCollection == null) {
				return;
			}
			// Finds the first child whose name sorts after the new name under the current culture,
			// and inserting there keeps the children in ascending name order. For example, with
			// children A, C, D, a new B gives index 1. A new Z finds no match (-1) and is appended
			// at Collections.Count.
			int firstLaterIndex = Collections.IndexOfFirst((Collection collection) => collection != null && string.Compare(argCollection.Name, collection.Name, StringComparison.CurrentCulture) < 0);
			InsertCollectionCore((firstLaterIndex >= 0) ? firstLaterIndex : Collections.Count, argCollection, isNewCollection, isBeingLoadedFromSource);
			if (ShouldShowContentsOfSubfolders) {
				// Now that a child exists and subfolder contents are shown, CanApplySort would
				// reject manual order. A manual order is therefore switched to the document's
				// default order and direction, and the collection is marked dirty, before the
				// child's images are added here and to the ancestors.
				if (SortedOrder == SortedOrder.manual) {
					SortedOrder = IDocument.DefaultSortSettingsProvider.DefaultSortOrder;
					SortAscending = IDocument.DefaultSortSettingsProvider.DefaultSortOrderAscending;
					IsDirty = true;
				}
				AddImagesFromChild(argCollection.GetAllInternalImages().ToList());
			}
		}

		internal void RemoveChildFolder(CatalogFolderCollection collection)
		{
			if (collection == null) {
				return;
			}
			// With subfolder contents shown, the child's images are removed from this folder
			// before the child collection itself is removed.
			if (ShouldShowContentsOfSubfolders) {
				RemoveImagesCore(collection.GetAllInternalImages());
			}
			RemoveCollectionCore(collection);
		}

		protected override void RemoveImageCore(IInternalImage argImage)
		{
			base.RemoveImageCore(argImage);
			// While subfolder contents are shown, each removal is repeated in every
			// CatalogFolderCollection ancestor, matching how additions are passed up.
			if (ShouldShowContentsOfSubfolders) {
				(ParentCollection as CatalogFolderCollection)?.RemoveImageCore(argImage);
			}
		}

		internal Collection[] ClearChildFolders(bool permanent)
		{
			return ClearCollectionsCore(permanent);
		}

		internal void InjectImage(IInternalImage image)
		{
			// Acts only when AddImageCore reports that the image was added. An image lying in this
			// folder marks the folder as added by the user. With subfolder contents shown, the
			// image is also pushed to the ancestors.
			if (AddImageCore(image, false)) {
				if (DoesImageBelongHereBasedOnLocation(image)) {
					AddedByUser = true;
				}
				if (ShouldShowContentsOfSubfolders) {
					(ParentCollection as CatalogFolderCollection)?.AddImagesFromChild(new IInternalImage[1]
					{
						image
					});
				}
			}
		}

		private bool DoesImageBelongHereBasedOnLocation(IInternalImage argImage)
		{
			return argImage.IsInLocation(FolderLocation);
		}

		public bool CanPartialChangePathTo(string absoluteFileSystemPath, out IList<ICatalogReferenceFolderCollection> unresolvableCollections, bool quickCheck = true)
		{
			unresolvableCollections = null;
			IList<LocationDrivenCollectionBase> list;
			bool result = CanChangePathToPartial(absoluteFileSystemPath, out list, quickCheck);
			// Keeps only the ICatalogReferenceFolderCollection entries from the base result. The
			// out value stays null when the base returns no list.
			if (list != null) {
				unresolvableCollections = new List<ICatalogReferenceFolderCollection>(list.OfType<ICatalogReferenceFolderCollection>());
			}
			return result;
		}

		public void LoadAllImagesInCollection()
		{
			FillCollection();
			// The method returns only after m_fillCollectionFinished is signalled following
			// FillCollection.
			m_fillCollectionFinished.Wait();
		}

		public void PartialChangePathTo(string absoluteFileSystemPath, out IList<ICatalogReferenceFolderCollection> unresolvedCollections)
		{
			ChangePathToPartial(absoluteFileSystemPath, out var unresolvedCollections2);
			unresolvedCollections = ((unresolvedCollections2 != null) ? new List<ICatalogReferenceFolderCollection>(unresolvedCollections2.OfType<ICatalogReferenceFolderCollection>()) : null);
		}

		internal CatalogFolderCollection ResolveDuplicateConflict(CatalogFolderCollection argDuplicate)
		{
			// Returns the collection that keeps the merged contents, and throws ArgumentException
			// if the two point to different cross-platform paths. When both are persistable, the
			// one with more children is emptied into the other. For example, 3 children here
			// against 2 in the duplicate makes the duplicate the result, and a tie keeps this one.
			// Otherwise a persistable collection is kept, and if neither is persistable, this one
			// is kept.
			if (this == argDuplicate) {
				return this;
			}
			CrossPlatformPath that = ToCrossPlatformPath();
			if (!argDuplicate.ToCrossPlatformPath().Equals(that)) {
				throw new ArgumentException("Given duplicate doesn't point to the same location...", nameof(argDuplicate));
			}
			CatalogFolderCollection catalogFolderCollection;
			CatalogFolderCollection argDestinationCollection;
			if (argDuplicate.IsPersistable && IsPersistable) {
				if (Collections.Count > argDuplicate.Collections.Count) {
					catalogFolderCollection = this;
					argDestinationCollection = argDuplicate;
				}
				else {
					catalogFolderCollection = argDuplicate;
					argDestinationCollection = this;
				}
			}
			else if (argDuplicate.IsPersistable) {
				catalogFolderCollection = this;
				argDestinationCollection = argDuplicate;
			}
			else if (IsPersistable) {
				catalogFolderCollection = argDuplicate;
				argDestinationCollection = this;
			}
			else {
				catalogFolderCollection = argDuplicate;
				argDestinationCollection = this;
			}
			TransferCollectionsContents(catalogFolderCollection, argDestinationCollection);
			return argDestinationCollection;
		}

		private static void TransferCollectionsContents(CatalogFolderCollection argSourceCollection, CatalogFolderCollection argDestinationCollection)
		{
			if (argSourceCollection == null) {
				return;
			}
			// Steps run in this order: ids are joined first, then the source's images are added
			// with their manual sort indexes reset, then the source's children are detached with
			// ClearCollectionsCore(false) and added to the destination.
			argDestinationCollection.m_imageAndVariantIdStore.UnionIdsWith(argSourceCollection.m_imageAndVariantIdStore);
			List<IInternalImage> list = argSourceCollection.GetAllInternalImages().ToList();
			argSourceCollection.ResetManualSortIndex(list);
			argDestinationCollection.AddImagesCore(list, true);
			foreach (Collection item in argSourceCollection.ClearCollectionsCore(false)) {
				argDestinationCollection.AddCollectionCore(item, false, false);
			}
		}

		private void ResetManualSortIndex(IEnumerable<IInternalImage> argImages)
		{
			// Sets ManualSortIndex to -1 on every stack of this collection whose image lies in
			// this folder's location.
			foreach (Stack item in Stacks.Where((Stack s) => DoesImageBelongHereBasedOnLocation(s.ImageInternal))) {
				item.ManualSortIndex = -1L;
			}
		}

		public override bool CanRename => true;

		public override bool Rename(string newName)
		{
			// Returns false and changes nothing when CanSetName rejects the name. Otherwise it
			// sets the name and marks the collection dirty.
			if (CanSetName(newName)) {
				Name = newName;
				IsDirty = true;
				return true;
			}
			return false;
		}

		protected override bool CanAlignImagesTrashedState(IInternalImage argImg)
		{
			// Trashed state is aligned only for images whose normalized directory path equals this
			// folder's path, so images shown here from subfolders are left out.
			return PathHelper.PathEquals(argImg?.ImageDirectoryIdentificationNormalizedPath, AbsoluteFileSystemPath);
		}

		private bool CanApplySort(SortedOrder argSortedOrder)
		{
			// Manual order is refused, and the error is shown, only while subfolder contents are
			// shown and at least one subfolder exists. Every other order passes.
			if (argSortedOrder == SortedOrder.manual && ShouldShowContentsOfSubfolders && HasSubFolders()) {
				m_manuallySortingError.Show();
				return false;
			}
			return true;
		}

		public override void ManualSortStacks(IEnumerable<IImagesStack> argStacks, IImagesStack argReference, bool argBefore = false)
		{
			if (CanApplySort(SortedOrder.manual)) {
				base.ManualSortStacks(argStacks, argReference, argBefore);
			}
		}

		public override void ManualSortStacks(IEnumerable<IImagesStack> argStacks, SortedOrder argOrder, bool argAscending = true)
		{
			if (CanApplySort(SortedOrder.manual)) {
				base.ManualSortStacks(argStacks, argOrder, argAscending);
			}
		}

		public override bool Sort(SortedOrder argSortOrder)
		{
			return CanApplySort(argSortOrder) && base.Sort(argSortOrder);
		}

		public override SortedOrder SortedOrder
		{
			get
			{
				return base.SortedOrder;
			}
			set
			{
				// A rejected value leaves the current order as it is, and CanApplySort has already
				// shown the error.
				if (CanApplySort(value)) {
					base.SortedOrder = value;
				}
			}
		}

		public void RemoveImagesOriginatingFromSubfolders()
		{
			// Images missing from the id store are the ones pulled up from subfolders. The query
			// runs over a ToList snapshot, so removing images does not change the sequence being
			// enumerated. After the removal, stats are cleared and requested again, and the three
			// count properties are raised.
			IEnumerable<IInternalImage> argImages = from i in GetAllInternalImages().ToList()
				where !m_imageAndVariantIdStore.ContainsImage(i)
				select i;
			RemoveImagesCore(argImages);
			m_statsEngine.ClearSearchStatsAsync(this);
			m_statsEngine.GetStatsForCollection(this);
			RaiseCountersChangedEvents();
		}

		private void AddImagesFromChildrenPrivate()
		{
			// Works depth-first: each child first gathers its own descendants' images, then its
			// full image set is added here, so a grandchild's image reaches every ancestor. A
			// folder with no children does nothing, including no stats reset.
			if (!Collections.IsNullOrEmpty()) {
				m_statsEngine.ClearSearchStatsAsync(this);
				m_statsEngine.GetSearchStatsFastAsync(this);
				List<IInternalImage> argImages = Collections.OfType<CatalogFolderCollection>().SelectMany((CatalogFolderCollection c) =>
				{
					c.AddImagesFromChildrenPrivate();
					return c.GetAllInternalImages();
				}).ToList();
				AddImagesCore(argImages, true);
			}
		}

		public void AddImagesFromChildren()
		{
			if (!ShouldShowContentsOfSubfolders) {
				throw new NotSupportedException();
			}
			AddImagesFromChildrenPrivate();
		}

		private void AddImagesFromChild(IEnumerable<IInternalImage> argImages)
		{
			if (!ShouldShowContentsOfSubfolders) {
				throw new NotSupportedException();
			}
			// Adds the images here and then to each ancestor in turn, going upward.
			// AddImagesFromChildrenPrivate works the other way and pulls images from below.
			AddImagesCore(argImages, false);
			(ParentCollection as CatalogFolderCollection)?.AddImagesFromChild(argImages);
		}

		private void RaiseCountersChangedEvents()
		{
			OnPropertyChanged("TotalNumberOfImages", true);
			OnPropertyChanged("TotalNumberOfVariants", true);
			OnPropertyChanged("TotalNumberOfLoadedVariants", true);
		}
	}
}
