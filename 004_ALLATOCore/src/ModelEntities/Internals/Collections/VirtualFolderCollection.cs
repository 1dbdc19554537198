/*
 * A folder-like collection that groups other collections and holds no stacks of its own. It
 * accepts smart collections, standard albums and other virtual folders as children, and accepts
 * projects only when no ancestor is a project. A child added to it is written to the database,
 * together with its subtree but without stacks, right after the base class inserts it.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

internal sealed class VirtualFolderCollection : VirtualFolderCollectionBase, IVirtualFolderCollection
{
	public VirtualFolderCollection(IPersistentDocument argDocument, string argName, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter,
		IBriviVelDocumentSearchStatsEngine argStatsEngine) : base(argDocument, false, argInitialSearch,
		argInitialFilter, argStatsEngine)
	{
		Name = argName;
		// Set on every construction path, since the persisted-data constructor also runs through
		// this one.
		ShouldUpdateChildren = true;
	}

	public VirtualFolderCollection(IPersistencyCollectionData argData, BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine) : this(argDocument, argData.CollectionName, null, null, argStatsEngine)
	{
		// The data is applied after construction, so the persisted name and settings replace the
		// null search and filter passed above.
		SetCollectionPersistencyData(argData);
	}

	public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
	{
		// The clone is built from the name and criteria and uses the destination catalog's search
		// engine.
		return new VirtualFolderCollection((BriviVelDocument) argDestinationDocument, Name, SearchCriteria, FiltersCriteria,
			((BriviVelDocument) argDestinationDocument).SearchEngine);
	}

	public override bool CanContainCollection(Type argCollectionType)
	{
		if (CollectionTypeValidations.IsSmartCollectionType(argCollectionType))
		{
			return true;
		}

		if (CollectionTypeValidations.IsStandardAlbumCollectionType(argCollectionType))
		{
			return true;
		}

		if (CollectionTypeValidations.IsStandardProjectType(argCollectionType))
		{
			// Climbs the whole parent chain, so a project nested at any depth under a project is
			// refused.
			return !IsInsideProject(); //Projects cannot contain other projects
		}

		if (CollectionTypeValidations.IsVirtualFolderCollectionType(argCollectionType))
		{
			return true;
		}

		return false;
	}

	protected override Stack CreateStackForImage(IInternalImage argImage,
		IStackDatabaseData argStackDatabaseData,
		[CanBeNull] ImageCollectionProperties argImageCollectionProperties)
	{
		return null; //no stacks in virtual folders
	}


	private bool IsInsideProject()
	{
		// Starts from the parent, so this folder's own type is never tested.
		for (var argCollection = ParentCollection; argCollection != null; argCollection = argCollection.ParentCollection)
		{
			if (CollectionTypeValidations.IsStandardProjectType(argCollection.GetType()))
			{
				return true;
			}
		}

		return false;
	}

	public override void AddCollection(Collection collection, Collection referencePoint = null, bool argInsertBeforeReference = true)
	{
		base.AddCollection(collection, referencePoint, argInsertBeforeReference);
		// The base insertion must come first, so the child is already attached when its subtree is
		// written.
		InsertOrUpdateCollectionToDBWithoutInsertingStacksRecursive(collection);
	}
}
