using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;
using ALLATO.FileSystem;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using System;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities
{
	/// <summary>
	/// Base contract for image collections: stacks, sorting, renaming, deletion and lazy content
	/// loading.
	/// </summary>
	public interface ICollection : IPropertySet, IUndo, IDisposableEx, ICollectionsCollection, IPopulatableSearchProvider, ISimpleCollection, IVariantsCollection
	{
		IP1ReadOnlyObservableCollection<IImagesStack> Stacks { get; }

		event EventHandler BeforeAddStack;

		event EventHandler AfterAddStack;
		
		void SortCollectionsSource(bool argSortChildCollections);

		/// <summary>
		/// While suspended, sorting is put off until ResumeSort; calls should come in pairs.
		/// </summary>
		bool SuspendedSort { get; }

		void SuspendSort();

		void ResumeSort();

		bool IsItemsCountKnownEvenOnUnloaded { get; }

		// ReSharper disable once InconsistentNaming
		bool IsVariantBased { get; }

		bool CanRename { get; }

		bool CanShare { get; }

		bool IsSharedOnline { get; set; }

		bool HasComments { get; set; }

		/// <summary>
		/// Call before Rename to check whether the name is allowed.
		/// </summary>
		bool CanSetName(string argNewName);
		bool Rename(string newName);

		SortedOrder SortedOrder { get; set; }
		bool SortAscending { get; set; }
		bool HasManualSortDefined { get; }
		
		/// <summary>
		/// Moves stacks next to the reference stack, after it unless argBefore is true.
		/// </summary>
		void ManualSortStacks(IEnumerable<IImagesStack> argStacks,
							  IImagesStack argReference,
							  bool argBefore = false);

		/// <summary>
		/// Orders the stacks by a sort key, ascending by default.
		/// </summary>
		void ManualSortStacks(IEnumerable<IImagesStack> argStacks,
							  SortedOrder argOrder,
							  bool argAscending = true);

		bool Collapsed { get; set; }

		DateTime? DateCreated { get; }

		DateTime? DateModified { get; }

		DateTime? ContentModifiedDate { get; }
		
		// if this is staying null, collection's compare page will be empty but selected compare pivot item
		// also VariantsPivotItemViewModel will not be able to set it's SelectedPivotItem to CompareInViewer 
		// (that is - it will negotiate a switch of pivot item to compare) and it will instead
		// be set back to EditInViewer (because better).
		// Aditionally, then rendered compare of variants on SingleImageEdit could be stale
		IImmutableList<IVariant> CompareVariants { get; set; }

		/// <summary>
		/// Counts may be known before loading only where IsItemsCountKnownEvenOnUnloaded is true.
		/// </summary>
		long TotalNumberOfImages { get; }
		
		long TotalNumberOfVariants { get; }

		/// <summary>
		/// A container holds child collections, not images of its own.
		/// </summary>
		bool IsContainerOnly { get;}

		bool IsCatalogTrashCollection { get; }

		// shouldn't there be a solution scoped to the catalog project too rather than document?
		// hmm queryable collection might open a door to it...
		ICollection ParentCollection { get; }
		
		IProjectCollection Project { get; }

		bool IsDirty { get; set; }

		long DatabaseID { get; }

		Guid UUID { get; }

		// ReSharper disable once InconsistentNaming
		IEnumerable<IImage> GetAllImages();

		// ReSharper disable once InconsistentNaming
		IEnumerable<IImage> GetAllFilteredImages();
		// ReSharper disable once InconsistentNaming
		IImage GetImage(string argUUID);
		bool HasAnyImagesIncludingChildCollections();

		/// <summary>
		/// Runs in the background; CancelAddKeywordsToLibrary stops it.
		/// </summary>
		void AddKeywordsToLibraryAsync();
		void CancelAddKeywordsToLibrary();

		// ReSharper disable once InconsistentNaming
		IEnumerable<IImage> GetSelectedImages();

		/// <summary>
		/// The token carries the chosen deletion method and where the request started; the callback
		/// gets paths and per-operation results.
		/// </summary>
		void DeleteVariants(IEnumerable<IVariant> argVariants, IVariantDeletionMessageHandler argMessageHandler, IDeletionProcessToken argHandlerToken, SilentModeOptions argSilentMode = SilentModeOptions.None,
					   Action<IEnumerable<string>, IEnumerable<KeyValuePair<FileSystem.IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted = null);

		bool Sort(SortedOrder sortOrder);

		/// <summary>
		/// Returns to the order before the last sort.
		/// </summary>
		void RevertSort();

		// ReSharper disable once InconsistentNaming
		bool HasCollection(ICollection activePrj,
						   bool immediateOnly = false);

		/// <summary>
		/// Position of a child among this collection's children, -1 when it is none of them.
		/// </summary>
		int GetChildCollectionIndex(ICollection argChildCollection);

		/// <summary>
		/// Asks that these variant ids load first; GetPriorityVariants returns the current list.
		/// </summary>
		bool RequestPriorityVariants(IEnumerable<long> VariantIds);

		IEnumerable<IGrouping<long, IVariantSimplePersistencyData>> VariantIdsGroupedByImageId { get; }
		
		// ReSharper disable once InconsistentNaming
		string CloudId { get; }


		/// <summary>
		/// Check HasUniqueID before GetUniqueID, which has no defined value otherwise.
		/// </summary>
		long GetUniqueID();
		bool HasUniqueID();
		bool InstantPersist { get; set; }
		
		/// <summary>
		/// Contents stay requested until the returned token is disposed.
		/// </summary>
		IDisposable RequestPopulateContents();
		
		bool IsContentsPopulateRequested { get; }
		
		long TotalNumberOfLoadedVariants { get; }
		
		bool UserSelectedVariantsAfterLoading { get; set; }
		
		/// <summary>
		/// The collection counts as loading until the token is disposed.
		/// </summary>
		IDisposable GetLoadingStateToken();

		/// <summary>
		/// Check before InsertLoadedImage, which adds a stored image with its stack and collection
		/// properties.
		/// </summary>
		bool CanInsertLoadedImage(IPersistencyImage argImage);

		/// <summary>
		/// Check CanAddImages before AddImages, which adds the images themselves to the collection.
		/// </summary>
		bool CanAddImages(IEnumerable<IImage> argImages);

		void AddImages(IEnumerable<IImage> argImages);
		
		void InsertLoadedImage(IPersistencyImage argImage,
							   IStackDatabaseData argStack,
							   ImageCollectionProperties argImageCollectionProperties);
		
		long[] GetPriorityVariants();
	}
}
