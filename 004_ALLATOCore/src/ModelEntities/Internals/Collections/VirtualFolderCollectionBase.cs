using System.ComponentModel;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

/// <summary>Base implementation for collections which store only child collections and cannot add images by themselves</summary>
internal abstract class VirtualFolderCollectionBase : Collection
{
	/// <summary>Creates new instance</summary>
	/// <param name="argDocument">BriviVelDocument</param>
	/// <param name="argEnableTrashRestore">Should trash restore be enabled</param>
	/// <param name="argInitialSearch">Initial search settings</param>
	/// <param name="argInitialFilter">Initial filter settings</param>
	/// <param name="argStatsEngine">Search statistics engine</param>
	protected VirtualFolderCollectionBase(IPersistentDocument argDocument, bool argEnableTrashRestore, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine) 
		: base(argDocument, argEnableTrashRestore, argInitialSearch, argInitialFilter, argStatsEngine, argDocument, "[Collection]", null)
	{
	}

	/// <summary>
	/// Notifies the all counts changed when removing collection which
	/// has some images.
	/// </summary>
	/// <param name="collection">Collection which has been removed or added.</param>
	private void NotifyAllCountsChangedWhenRemovingOrAddingCollection(Collection collection)
	{
		// The check reads the removed or added child's own totals, so a child holding no images
		// and no variants changes nothing here and raises no event.
		if (collection.TotalNumberOfImages > 0 || collection.TotalNumberOfVariants > 0)
		{
			// Both totals are raised together because a child carries images and variants at once
			// and the sums below include every non-smart child.
			OnPropertyChanged(nameof(TotalNumberOfImages), emitEvent: true);
			OnPropertyChanged(nameof(TotalNumberOfVariants), emitEvent: true);
		}
	}

	/// <inheritdoc />
	public sealed override bool IsContainerOnly { get { return true; } }

	/// <inheritdoc />
	public override long TotalNumberOfImages
		=> Collections.Where(x => x is not ISmartCollection).Sum(c => c.TotalNumberOfImages);

	/// <inheritdoc />
	public override long TotalNumberOfVariants
		=> Collections.Where(x => x is not ISmartCollection).Sum(c => c.TotalNumberOfVariants);

	/// <inheritdoc />
	public override long TotalNumberOfLoadedVariants => TotalNumberOfVariants;

	/// <inheritdoc />
	protected override bool InsertLoadedCollection(Collection argCollection)
	{
		// Only a child the base actually inserted gets the handler, so a refused insert leaves no
		// subscription behind.
		if (base.InsertLoadedCollection(argCollection))
		{
			argCollection.PropertyChanged += ChildCollectionPropertyChanged;
			return true;
		}

		return false;
	}

	/// <inheritdoc />
	protected override void RemoveCollection(Collection collection, bool permanent)
	{
		// The base removal runs first so that listeners of the raised events see totals that no
		// longer include the removed child.
		base.RemoveCollection(collection, permanent);

		collection.PropertyChanged -= ChildCollectionPropertyChanged;
		NotifyAllCountsChangedWhenRemovingOrAddingCollection(collection);
	}

	/// <inheritdoc />
	public sealed override bool IsItemsCountKnownEvenOnUnloaded => false;

	/// <inheritdoc />
	public override void AddCollection(Collection collection, Collection referencePoint = null, bool argInsertBeforeReference = true)
	{
		// Read before the base call, since the base may set the parent; a move inside this same
		// folder must not subscribe twice.
		var argCollectionAlreadyContained = collection.ParentCollection == this;

		base.AddCollection(collection, referencePoint, argInsertBeforeReference);

		if (argCollectionAlreadyContained)
		{
			// Already subscribed when it was first added, so the totals are unchanged and no event
			// is needed.
			return;
		}

		collection.PropertyChanged += ChildCollectionPropertyChanged;
		NotifyAllCountsChangedWhenRemovingOrAddingCollection(collection);
	}

	/// <summary>
	/// Forwards only the two count changes of a child; smart collections also raise them here even
	/// though the totals exclude them.
	/// </summary>
	private void ChildCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
			case nameof(TotalNumberOfImages):
			case nameof(TotalNumberOfVariants):
				OnPropertyChanged(e, emitEvent: true);
				break;
		}
	}
}
