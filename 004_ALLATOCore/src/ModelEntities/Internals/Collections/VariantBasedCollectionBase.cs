/*
 * Base class for albums whose membership is kept per variant rather than per image. Membership
 * lives in the shared link set, m_variantLinksLockMe, plus the ids loaded from storage in
 * m_variantLinksFromDB, and the add, remove and delete work is delegated to a VariantsLogic bound
 * to that same set. After adding or deleting, the class raises VariantsAdded or VariantsRemoved
 * for the variants passed in. The clone for another catalog is an AlbumCollection built from the
 * name and criteria.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

internal abstract class VariantBasedCollectionBase : AlbumCollectionBase, IVariantBasedCollection
{
	private readonly VariantsLogic m_variantsLogic;

	protected VariantBasedCollectionBase(string argName, IPersistentDocument argDocument,
		bool argEnableTrashRestore, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter,
		IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null) : base(argName, argDocument,
		argEnableTrashRestore, argInitialSearch, argInitialFilter, argStatsEngine, argUUID)
	{
		m_variantsLogic = new VariantsLogic(this, m_variantLinksLockMe);
	}

	public override bool CanModifyContents => true;

	/// <summary>
	/// The album in another catalog is a plain album with the name and the search and filter
	/// criteria; an exact clone keeps the UUID too.
	/// </summary>
	public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
	{
		var destination = (BriviVelDocument)argDestinationDocument;
		// The destination's own search engine is used, so the clone's statistics come from the
		// target catalog.
		return new AlbumCollection(Name, destination, SearchCriteria, FiltersCriteria, destination.SearchEngine, argExactClone ? UUID : null);
	}

	public override bool IsVariantBased => true;

	public IReadOnlyCollection<long> VariantLinksFromDB => m_variantLinksFromDB;

	bool IVariantBasedCollection.IsSelectedCollection => IsSelectedCollection;

	IPersistentDocument IVariantBasedCollection.PersistentDocument => PersistentDocument;

	public override long TotalNumberOfVariants => m_variantsLogic.TotalNumberOfVariants;

	internal override IEnumerable<IVariant> GetVariantsForASingleImageFromCollection(IInternalImage argImage)
	{
		lock (m_variantLinksLockMe)
		{
			// A variant counts as a member if it has an in-memory link or its persistent id is
			// among the links loaded from storage, so members that are not yet linked in memory
			// are still found.
			return argImage.Variants.Where(v =>
				m_variantLinksLockMe.Any(vl => vl.Variant == v) || m_variantLinksFromDB.Contains(v.PersistentId))
				.ToArray();
		}
	}

	internal override event EventHandler<IEnumerable<IVariant>> VariantsAdded;

	internal override event EventHandler<IEnumerable<IVariant>> VariantsRemoved;

	public override IReadOnlyList<IVariant> GetAllVariants()
	{
		lock (m_variantLinksLockMe)
		{
			return base.GetAllVariants().ToHashSet().Intersect(m_variantLinksLockMe.Select(vl => vl.Variant).ToHashSet())
				.ToList();
		}
	}

	protected override void AddItem(BriviVelImage argImage)
	{
		// AddItem adds every variant of the image through the same path as AddVariants, but raises
		// no VariantsAdded event itself.
		m_variantsLogic.AddItem(argImage, (variant, type) => base.OnVariantAdded(variant, type),
			(images, isFromVariants) => AddImagesCore(images, isFromVariants));
	}

	bool IVariantBasedCollection.Contains(IVariant argVariant)
	{
		return m_variantsLogic.Contains(argVariant);
	}

	public override void AddVariants(IEnumerable<IVariant> argVariants)
	{
		m_variantsLogic.AddVariants(argVariants, (variant, type) => base.OnVariantAdded(variant, type),
			(images, isFromVariants) => AddImagesCore(images, isFromVariants));

		// Raised for the whole input after VariantsLogic finishes, including variants that were
		// already members.
		VariantsAdded?.Invoke(this, argVariants);
	}

	protected override void OnVariantAdded(IVariant argVariant, HowVariantWasAddedEnum argHowVariantWasAdded)
	{
		m_variantsLogic.OnVariantAdded(argVariant, argHowVariantWasAdded,
			(variant, type) => base.OnVariantAdded(variant, type));

		// Raised even when VariantsLogic returned early without calling the base handler, such as
		// for a persisted variant whose id is not in this collection's storage links.
		VariantsAdded?.Invoke(this, new[] { argVariant });
	}

	public override void RemoveVariants(IEnumerable<IVariant> argVariants)
	{
		m_variantsLogic.RemoveVariants(argVariants, (variant) => base.OnVariantRemoved(variant),
			(images) => RemoveImagesCore(images));
	}

	protected override void OnVariantRemoved(IVariant argVariant)
	{
		m_variantsLogic.OnVariantRemoved(argVariant, (variant) => base.OnVariantRemoved(variant));
	}

	public override void DeleteVariants(IEnumerable<IVariant> argVariants,
		IVariantDeletionMessageHandler argMessageHandler, IDeletionProcessToken argHandlerToken,
		SilentModeOptions argSilentMode = SilentModeOptions.None,
		Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>>
			argOnDeletionCompleted = null)
	{
		// The base members are passed as delegates, so VariantsLogic can choose between real
		// deletion and plain removal from the album.
		m_variantsLogic.DeleteVariants(argVariants, argMessageHandler, argHandlerToken, argSilentMode, argOnDeletionCompleted, base.OnVariantRemoved,
			base.DeleteVariants, RemoveImagesCore);

		// Raised with the full input list whichever path ran, and also when the input was empty
		// and VariantsLogic did nothing.
		VariantsRemoved?.Invoke(this, argVariants);
	}
}
