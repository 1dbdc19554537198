/*
 * A collection that lives only in memory and tracks images by their variants. It keeps the same
 * shared variant-link set and delegates to VariantsLogic as the album collections do, with one
 * difference: it never reports itself dirty or persistable, and it raises no VariantsAdded or
 * VariantsRemoved events. Images are admitted or removed only when every one is an internal image
 * of this collection's own document. Per-image collection data comes from
 * TemporaryImageRelatedDataProvider, so no stack is fetched from storage and property changes go
 * to a no-op persistence.
 */
using System.Collections.Concurrent;

using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

/// <summary>
/// Cannot hold child collections; deleting variants and adding to the loaded selection have no
/// effect here.
/// </summary>
internal class TemporaryCullingCollection : Collection, IVariantBasedCollection
{
	private readonly VariantsLogic m_variantsLogic;

	public TemporaryCullingCollection(IPersistentDocument argDocument, ISearchCriteria argInitialSearch,
		ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine) : base(argDocument, false, argInitialSearch,
		argInitialFilter, argStatsEngine, new TemporaryImageRelatedDataProvider(), "[Collection]")
	{
		// The link set handed over is this collection's own m_variantLinksLockMe, so VariantsLogic
		// reads, writes and locks the same object that GetAllVariants locks below.
		m_variantsLogic = new VariantsLogic(this, m_variantLinksLockMe);
	}

	public override bool CanContainCollection(Type argCollectionType)
	{
		return false;
	}

	protected override Stack CreateStackForImage(IInternalImage argImage,
		IStackDatabaseData argStackDatabaseData,
		ImageCollectionProperties argImageCollectionProperties)
	{
		return new Stack(this, argImage, argImageCollectionProperties);
	}

	public override bool IsDirty
	{
		// Always false, and the setter discards any value, so nothing marks this collection for
		// saving.
		get => false;
		set { }
	}

	public override bool IsPersistable => false;

	public override bool CanModifyContents => true;

	public override bool IsVariantBased => true;

	public IReadOnlyCollection<long> VariantLinksFromDB => m_variantLinksFromDB;

	bool IVariantBasedCollection.IsSelectedCollection => IsSelectedCollection;

	IPersistentDocument IVariantBasedCollection.PersistentDocument => PersistentDocument;

	public override long TotalNumberOfVariants => m_variantsLogic.TotalNumberOfVariants;

	public override void AddVariants(IEnumerable<IVariant> argVariants)
	{
		// The base callback is wrapped so that VariantsLogic can reach Collection's OnVariantAdded
		// directly, without recursing into this class's override.
		m_variantsLogic.AddVariants(argVariants,
			(variant, type) => base.OnVariantAdded(variant, type),
			(images, isFromVariants) => AddImagesCore(images, isFromVariants));
	}

	protected override void OnVariantAdded(IVariant argVariant, HowVariantWasAddedEnum argHowVariantWasAdded)
	{
		m_variantsLogic.OnVariantAdded(argVariant, argHowVariantWasAdded,
			(variant, type) => base.OnVariantAdded(variant, type));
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
		SilentModeOptions argSilentMode,
		Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>>
			argOnDeletionCompleted = null)
	{
	}

	public bool Contains(IVariant argVariant)
	{
		return m_variantsLogic.Contains(argVariant);
	}

	public override IReadOnlyList<IVariant> GetAllVariants()
	{
		lock (m_variantLinksLockMe)
		{
			// Only variants that the base collection knows and that also have an in-memory link
			// are returned; ids known only from VariantLinksFromDB are left out.
			return base.GetAllVariants().ToHashSet().Intersect(m_variantLinksLockMe.Select(vl => vl.Variant).ToHashSet())
				.ToList();
		}
	}

	public override IEnumerable<IVariant> GetAllFilteredAndVisibleVariants()
	{
		// No extra visibility filter is applied beyond the base filtered set.
		return GetAllFilteredVariants();
	}

	protected override bool CanAddImagesCore(IEnumerable<IImage> argImages)
	{
		return AreImagesPossibleToAddRemoveCheck(argImages);
	}

	protected override bool CanRemoveImagesCore(IEnumerable<IImage> argImages)
	{
		return AreImagesPossibleToAddRemoveCheck(argImages);
	}

	private bool AreImagesPossibleToAddRemoveCheck(IEnumerable<IImage> argImages)
	{
		// A null sequence yields false, so both CanAddImagesCore and CanRemoveImagesCore refuse
		// it; a single image from another document refuses the whole batch.
		return argImages != null && argImages.All(i => i is IInternalImage && i.Document == IDocument);
	}

	protected override void AddToSelectionLoaded(IVariant argVariant)
	{
	}
}
