/*
 * Counts images and variants for a referenced-folder collection. Its own items live in an
 * ImageAndVariantIdStore, which only admits items that pass a membership test. When subfolders are
 * included, the totals of all sub-collections are added each time a total is read. The class
 * listens to the observable sub-collection list and keeps a property-changed subscription on each
 * child, so child count changes, and adds or removals of children that hold images, are passed on
 * through the two count-changed delegates. Every prediction call throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections.Counters;

internal class ReferencedFolderCollectionCounter : ICollectionCounter
{
	[NotNull]
	private readonly IP1ReadOnlyObservableCollection<ICollection> m_subCollections;

	[NotNull]
	private readonly RaiseCountChangedEvent m_raiseEventImagesChanged;

	[NotNull]
	private readonly RaiseCountChangedEvent m_raiseEventVariantsChanged;

	[NotNull]
	private readonly Func<IInternalImage, bool> m_isInCollection;

	[NotNull]
	private readonly Func<bool> m_includeSubfolders;

	[NotNull]
	private readonly ImageAndVariantIdStore m_imageAndVariantIdStore;

	/// <summary>
	/// Keeps the children this instance has subscribed to. Reset needs this list, because that
	/// event carries no old items to unsubscribe.
	/// </summary>
	[NotNull]
	private readonly List<ICollection> m_subscribedSubCollections = new List<ICollection>();

	public ReferencedFolderCollectionCounter(
		[NotNull] IP1ReadOnlyObservableCollection<ICollection> argSubCollections, [NotNull] RaiseCountChangedEvent argRaiseEventImagesChanged,
		[NotNull] RaiseCountChangedEvent argRaiseEventVariantsChanged, [NotNull] Func<IInternalImage, bool> argIsInCollection,
		[NotNull] Func<bool> argIncludeSubfolders, [NotNull] ImageAndVariantIdStore argImageAndVariantIdStore)
	{
		m_imageAndVariantIdStore = argImageAndVariantIdStore;
		m_subCollections = argSubCollections;
		m_raiseEventImagesChanged = argRaiseEventImagesChanged;
		m_raiseEventVariantsChanged = argRaiseEventVariantsChanged;
		m_isInCollection = argIsInCollection;
		m_includeSubfolders = argIncludeSubfolders;
		// Only this list event is subscribed here; children already in the list are not watched
		// until a later Add or Replace event brings them in.
		m_subCollections.CollectionChanged += OnSubCollectionsChanged;
	}

	private void OnSubCollectionsChanged(object argSender, NotifyCollectionChangedEventArgs argE)
	{
		switch (argE.Action)
		{
			case NotifyCollectionChangedAction.Add:
				foreach (var c in argE.NewItems)
				{
					(c as ICollection).PropertyChanged += OnSubCollectionPropertyChanged;
					m_subscribedSubCollections.Add(c as ICollection);
				}

				break;
			case NotifyCollectionChangedAction.Remove:
				foreach (var c in argE.OldItems)
				{
					(c as ICollection).PropertyChanged -= OnSubCollectionPropertyChanged;
					m_subscribedSubCollections.Remove(c as ICollection);
				}

				break;
			// Reset only unsubscribes and forgets all children; any items still present after the
			// reset are not subscribed again here.
			case NotifyCollectionChangedAction.Reset:
				foreach (var c in m_subscribedSubCollections)
				{
					c.PropertyChanged -= OnSubCollectionPropertyChanged;
				}

				m_subscribedSubCollections.Clear();
				break;
			case NotifyCollectionChangedAction.Replace:
				foreach (var c in argE.OldItems)
				{
					(c as ICollection).PropertyChanged -= OnSubCollectionPropertyChanged;
					m_subscribedSubCollections.Remove(c as ICollection);
				}

				foreach (var c in argE.NewItems)
				{
					(c as ICollection).PropertyChanged += OnSubCollectionPropertyChanged;
					m_subscribedSubCollections.Add(c as ICollection);
				}

				break;
		}

		// Adding or removing a referenced-folder collection that already has images raises both
		// events with false. The check looks only at image counts, and it does so for the variants
		// event too.
		if ((argE?.NewItems?.OfType<ICatalogReferenceFolderCollection>()
				.Any(c => c.TotalNumberOfImages > 0) ?? false)
			|| (argE?.OldItems?.OfType<ICatalogReferenceFolderCollection>()
				.Any(c => c.TotalNumberOfImages > 0) ?? false))
		{
			m_raiseEventImagesChanged(false);
			m_raiseEventVariantsChanged(false);
		}
	}

	private void OnSubCollectionPropertyChanged(
		object argSender, PropertyChangedEventArgs argE)
	{
		// With subfolders excluded, child counts do not affect this total, so child changes are
		// ignored.
		if (!m_includeSubfolders())
		{
			return;
		}

		if (argE.PropertyName == nameof(TotalNumberOfImages))
		{
			m_raiseEventImagesChanged(false);
		}

		if (argE.PropertyName == nameof(TotalNumberOfVariants))
		{
			m_raiseEventVariantsChanged(false);
		}
	}

	/// <inheritdoc />
	public long TotalNumberOfImages
	{
		get
		{
			// Without subfolders, only this folder's own images are counted.
			if (!m_includeSubfolders())
			{
				return m_imageAndVariantIdStore.ImageCount;
		}

			var localImages = m_imageAndVariantIdStore.ImageCount;
			// For example, 5 local images plus children with 3 and 4 images gives 12. The
			// subfolder flag is read on each call, so changing it affects the next read.
			return localImages + m_subCollections.Sum(c => c.TotalNumberOfImages);
		}
	}

	/// <inheritdoc />
	public long TotalNumberOfVariants
	{
		get
		{
			if (!m_includeSubfolders())
			{
				return m_imageAndVariantIdStore.VariantCount;
			}
			var localVariants = m_imageAndVariantIdStore.VariantCount;
			return localVariants + m_subCollections.Sum(c => c.TotalNumberOfVariants);
		}
	}

	/// <inheritdoc />
	public bool SetPredictedTotalNumberOfImages(long argNumber) => throw new System.NotSupportedException();

	/// <inheritdoc />
	public bool SetPredictedTotalNumberOfVariants(long argNumber) => throw new System.NotSupportedException();
	
	/// <inheritdoc />
	public void IncrementPredictedTotalNumberOfImages() => throw new System.NotSupportedException();

	/// <inheritdoc />
	public void IncrementPredictedTotalNumberOfVariants() => throw new System.NotSupportedException();

	/// <inheritdoc />
	public void DecrementPredictedTotalNumberOfImages() => throw new System.NotSupportedException();

	/// <inheritdoc />
	public void DecrementPredictedTotalNumberOfVariants() => throw new System.NotSupportedException();

	public void AddItem(IInternalImage argImage, bool argFromPersistence)
	{
		// Images that fail the membership test are ignored and never enter the store.
		if (!m_isInCollection(argImage))
		{
			return;
		}

		if(!m_imageAndVariantIdStore.AddImage(argImage))
		{
			m_raiseEventImagesChanged(true);
		}
	}

	public void AddItem(IVariant argVariant, bool argFromPersistence)
	{
		// A variant's membership is decided by the image it belongs to.
		if (!m_isInCollection(argVariant.Image as IInternalImage))
		{
			return;
		}

		if(!m_imageAndVariantIdStore.AddVariant(argVariant))
		{
			m_raiseEventVariantsChanged(true);
		}
	}

	/// <summary>
	/// Removal skips the membership test and raises a dirty event only when the store reports that
	/// the image was removed.
	/// </summary>
	public void RemoveItem(IInternalImage argImage)
	{
		if(m_imageAndVariantIdStore.RemoveImage(argImage))
		{
			m_raiseEventImagesChanged(true);
		}
	}

	public void RemoveItem(IVariant argVariant)
	{
		if(m_imageAndVariantIdStore.RemoveVariant(argVariant))
		{
			m_raiseEventVariantsChanged(true);
		}
	}

	/// <summary>
	/// The owner supplies this delegate to publish a count change. The flag is true for changes to
	/// this folder's own items and false for changes passed on from children.
	/// </summary>
	public delegate void RaiseCountChangedEvent(bool argSetAsDirty);
}
