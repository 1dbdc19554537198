/*
 * Holds the membership rules shared by variant-based collections. Its state is the owner
 * collection and the owner's own link set, which also serves as the lock object. The owner passes
 * its base-class handlers and image add and remove routines in as delegates, so this class can
 * update the link set first and then call back into the owner. Links are added to the in-memory
 * set before OnVariantAdded runs, and OnVariantAdded reads the set to decide whether to persist a
 * link.
 */
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Variants;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

internal class VariantsLogic
{
	private readonly IVariantBasedCollection m_ownerCollection;
	/// <summary>
	/// This is the owner's set object, not a copy; every access here and in the owner must hold its
	/// lock.
	/// </summary>
	private readonly HashSet<IVariantInCollectionLink> m_variantLinksLockMe;

	public VariantsLogic(IVariantBasedCollection argOwnerCollection,
		HashSet<IVariantInCollectionLink> argVariantLinksLockMe)
	{
		m_ownerCollection = argOwnerCollection;
		m_variantLinksLockMe = argVariantLinksLockMe;
	}

	internal void AddVariants(IEnumerable<IVariant> argVariants,
		Action<IVariant, HowVariantWasAddedEnum> argBaseOnVariantAdded,
		Action<IEnumerable<IInternalImage>, bool> argAddImagesCore)
	{
		// The owner's check is enforced with an exception, so callers must test CanAddVariants
		// first if they want to avoid throwing.
		if (!m_ownerCollection.CanAddVariants(argVariants))
		{
			throw new InvalidOperationException("Unable to add variants to the collection");
		}

		// Splits the input by whether the variant's image is already in the collection; both
		// queries are lazy and are evaluated each time they are enumerated.
		var argVariantsForLoadedImages = argVariants.Where(v => m_ownerCollection.Images.Contains(v.Image));
		var argVariantsNotLoadedYet = argVariants.Except(argVariantsForLoadedImages);

		// Handle already loaded images triggering onVariantAdded events straight away. It would otherwise have to be done
		// from deep inside BriviVelImage while it was being asynchronously loaded and this caused deadlock
		foreach (var variant in argVariantsForLoadedImages)
		{
			// Variants that are already linked are skipped, so adding the same variant twice
			// neither persists nor notifies twice.
			if (Contains(variant) == false)
			{
				lock (m_variantLinksLockMe)
				{
					m_variantLinksLockMe.Add(new VariantInCollectionLink(variant, m_ownerCollection));
				}

				// The link is added first so that the AddedExistingIntoCollection branch finds it
				// and persists it; without that step it would return at once.
				OnVariantAdded(variant, HowVariantWasAddedEnum.AddedExistingIntoCollection, argBaseOnVariantAdded);
			}
		}

		lock (m_variantLinksLockMe)
		{
			foreach (var variant in argVariantsNotLoadedYet)
			{
				m_variantLinksLockMe.Add(new VariantInCollectionLink(variant, m_ownerCollection));
			}
		}

		// Distinct keeps an image with several new variants from being added more than once.
		var argImagesFromVariants = argVariantsNotLoadedYet.Select(v => v.Image).Distinct()
			.Cast<IInternalImage>();
		foreach (var image in argImagesFromVariants.Where(i => i.HasTrashedFlag))
		{
			image.HasTrashedFlag = false; //reset the trashed flag because we are adding its variant into a collection
		}

		// Variants of images that are not loaded yet get no notification here; only the images are
		// handed to the owner.
		argAddImagesCore.Invoke(argImagesFromVariants, false);
	}

	internal void OnVariantAdded(IVariant argVariant, HowVariantWasAddedEnum argHowVariantWasAdded,
		Action<IVariant, HowVariantWasAddedEnum> argBaseOnVariantAdded)
	{
		argVariant.Image.UpdateCachedProperties();

		var link = new VariantInCollectionLink(argVariant, m_ownerCollection);

		switch (argHowVariantWasAdded)
		{
			case HowVariantWasAddedEnum.LoadedFromPersistence:
				// A variant loaded from storage joins the in-memory set only when its persistent
				// id is among this collection's stored links; otherwise the base handler is not
				// called.
				if (m_ownerCollection.VariantLinksFromDB.Contains(argVariant.PersistentId))
				{
					lock (m_variantLinksLockMe)
					{
						m_variantLinksLockMe.Add(link);
					}
				}
				else
				{
					return;
				}

				break;
			case HowVariantWasAddedEnum.CreatedOrCloned:
				// Only the selected collection claims a new or cloned variant; any other
				// collection ignores it.
				if (!m_ownerCollection.IsSelectedCollection)
				{
					return; 
				}

				lock (m_variantLinksLockMe)
				{
					m_variantLinksLockMe.Add(link);
				}

				m_ownerCollection.PersistentDocument.PersistVariantLinkAsync(link);
				
				break;
			case HowVariantWasAddedEnum.AddedExistingIntoCollection:
				var linkExisted = false;
				lock (m_variantLinksLockMe)
				{
					// Relies on link equality: the freshly built link matches a stored one only if
					// the two compare equal.
					linkExisted = m_variantLinksLockMe.Contains(link);
				}

				if (linkExisted)
				{
					m_ownerCollection.PersistentDocument.PersistVariantLinkAsync(link);
				}
				else
				{
					return;
				}

				break;
			default:
				throw new NotSupportedException($"We don't handle {argHowVariantWasAdded} case");
		}

		// Reached only by the branches that added or confirmed the link; every early return skips
		// the base notification.
		argBaseOnVariantAdded(argVariant, argHowVariantWasAdded);
	}

	internal void RemoveVariants(IEnumerable<IVariant> argVariants, Action<IVariant> argBaseOnVariantRemoved,
		Action<IEnumerable<IInternalImage>> argRemoveImagesCore)
	{
		if (!m_ownerCollection.CanRemoveVariants(argVariants))
		{
			throw new InvalidOperationException("Unable to remove variants");
		}

		// An image is removed whole only when all of its variants are in the request. For example,
		// for an image with 3 variants, passing all 3 removes the image, while passing 2 removes
		// just those 2 links below.
		var argImages = argVariants.GroupBy(v => v.Image)
			.Where(group => group.Key.Variants.Count == group.Count()).Select(group => group.Key);

		argRemoveImagesCore(argImages.Cast<IInternalImage>());

		var argVariantsNotInImages =
			argVariants.Except(argImages.SelectMany(i => i.Variants)); // all variants still alive need to be removed from the collection
		foreach (var variant in argVariantsNotInImages)
		{
			OnVariantRemoved(variant, argBaseOnVariantRemoved);
		}
	}

	internal void OnVariantRemoved(IVariant argVariant, Action<IVariant> argBaseOnVariantRemoved)
	{
		if (argVariant == null)
		{
			return;
		}
		var link = new VariantInCollectionLink(argVariant, m_ownerCollection);
		bool linkExisted;
		lock (m_variantLinksLockMe)
		{
			// Remove returns whether the link was present, which decides whether storage deletion
			// and the base notification happen.
			linkExisted = m_variantLinksLockMe.Remove(link);
		}
		if (linkExisted)
		{
			// The link is deleted from storage and from the in-memory set.
			m_ownerCollection.PersistentDocument.DeleteVariantLinkAsync(link);
			argBaseOnVariantRemoved(argVariant);
		}
		// Cached properties are refreshed even when the variant was not a member.
		argVariant.Image.UpdateCachedProperties();
	}

	internal void DeleteVariants(IEnumerable<IVariant> argVariants, IVariantDeletionMessageHandler argMessageHandler,
		IDeletionProcessToken argHandlerToken, SilentModeOptions argSilentMode,
		Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted,
		Action<IVariant> argBaseOnVariantRemoved,
		Action<IEnumerable<IVariant>, IVariantDeletionMessageHandler, IDeletionProcessToken, SilentModeOptions, Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>>>
			argDeleteVariants,
		Action<IEnumerable<IInternalImage>> argRemoveImagesCore)
	{
		if (argVariants == null || !argVariants.Any())
		{
			return;
		}

		// Only the disk and trash methods reach real deletion; a null token or any other method
		// takes the album-removal path.
		if (argHandlerToken?.HowToSelectDeletionMethod == DeletionMethodSelectionOptions.DeleteFromDisk ||
			argHandlerToken?.HowToSelectDeletionMethod == DeletionMethodSelectionOptions.Trash)
		{
			argDeleteVariants(argVariants, argMessageHandler, argHandlerToken, argSilentMode, argOnDeletionCompleted);
		}
		else
		{
			var argModifyVariantsInCollectionAction =
				new RemoveVariantInVariantBasedAlbumAction(m_ownerCollection, argVariants);

			// With an undo manager the removal is recorded so it can be undone; otherwise the
			// action runs directly.
			if (m_ownerCollection?.Document?.UndoManager is { } argUndoManager)
			{
				argUndoManager.Do(argModifyVariantsInCollectionAction);
			}
			else
			{
				argModifyVariantsInCollectionAction.Do();
			}
		}
	}

	public bool Contains(IVariant argVariant)
	{
		var validationLink = new VariantInCollectionLink(argVariant, m_ownerCollection);

		lock (m_variantLinksLockMe)
		{
			return m_variantLinksLockMe.Contains(validationLink);
		}
	}

	internal long TotalNumberOfVariants
	{
		get
		{
			lock (m_variantLinksLockMe)
			{
				// The in-memory count wins once any link exists: with 0 links and 5 stored ids the
				// result is 5, with 3 links it is 3.
				return m_variantLinksLockMe.Count != 0 ?
						m_variantLinksLockMe.Count :
						m_ownerCollection.VariantLinksFromDB.Count;
			}
		}
	}

	internal void AddItem(BriviVelImage argImage, Action<IVariant, HowVariantWasAddedEnum> argBaseOnVariantAdded,
		Action<IEnumerable<IInternalImage>, bool> argAddImagesCore)
	{
		AddVariants(argImage.Variants, argBaseOnVariantAdded, argAddImagesCore);
	}
}
