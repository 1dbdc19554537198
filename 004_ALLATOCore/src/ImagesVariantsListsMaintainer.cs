/*
 * Keeps flat lists of the images and variants of an observable collection of stacks, built lazily.
 * A change to the stacks, to a stack's images or to an image's variants only marks the lists dirty
 * and raises the reset events. The next read rebuilds them under a lock, subscribing to newly seen
 * stacks and images and unsubscribing from those that are gone, so handlers follow the current
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	/// <summary>
	/// Keeps the images and the variants of a list of stacks as flat lists in stack order, rebuilt
	/// when the stacks, a stack's image or an image's variants change. ImagesReset and VariantsReset
	/// tell that a list was rebuilt.
	/// </summary>
	internal class ImagesVariantsListsMaintainer
	{
		[NotNull] private readonly IP1ReadOnlyObservableCollection<Stack> m_stacks;
		[NotNull] private readonly object m_lock = new object();
		[NotNull] private readonly HashSet<IImage> m_watchedImages = new HashSet<IImage>();
		[NotNull] private readonly HashSet<Stack> m_watchedStacks = new HashSet<Stack>();
		private IReadOnlyList<IImage> m_images = new IImage[0];
		private IReadOnlyList<IVariant> m_variants = new IVariant[0];
		private HashSet<IImage> m_imageSet = new HashSet<IImage>();
		/// <summary>
		/// Starts true so that the first read builds the lists.
		/// </summary>
		private bool m_dirty = true;

		public event EventHandler ImagesReset;

		public event EventHandler VariantsReset;

		public ImagesVariantsListsMaintainer([NotNull] IP1ReadOnlyObservableCollection<Stack> argStacks)
		{
			m_stacks = argStacks ?? throw new ArgumentNullException(nameof(argStacks));
			m_stacks.CollectionChanged += OnStacksChanged;
		}

		public IReadOnlyList<IImage> GetAllImagesList()
		{
			Rebuild();
			return m_images;
		}

		public IReadOnlyList<IVariant> GetAllVariantsList()
		{
			Rebuild();
			return m_variants;
		}

		public bool Contains([CanBeNull] IImage argImage)
		{
			if (argImage == null)
			{
				return false;
			}
			Rebuild();
			return m_imageSet.Contains(argImage);
		}

		public int VariantCount => GetAllVariantsList().Count;

		private void Rebuild()
		{
			lock (m_lock)
			{
				if (!m_dirty)
				{
					return;
				}
				var stacks = m_stacks.ToList();
				// HashSet.Add returns true only for a stack not yet watched, so each stack is
				// subscribed once however often the lists are rebuilt.
				foreach (var stack in stacks.Where(s => m_watchedStacks.Add(s)))
				{
					stack.ImagesCollectionChanged += OnStackImagesChanged;
				}
				// Stacks that left the collection are unsubscribed and forgotten; ToList copies
				// them first because the set is changed in the loop.
				foreach (var stack in m_watchedStacks.Except(stacks).ToList())
				{
					stack.ImagesCollectionChanged -= OnStackImagesChanged;
					m_watchedStacks.Remove(stack);
				}
				// Stacks without an image are skipped and an image shared by stacks is kept once,
				// at its first stack: stacks A(img1), B(null), C(img1), D(img2) give [img1, img2].
				var images = stacks.Select(s => s.Image).Where(i => i != null).Distinct().ToList();
				foreach (var image in images.Where(i => m_watchedImages.Add(i)))
				{
					image.Variants.CollectionChanged += OnVariantsChanged;
				}
				foreach (var image in m_watchedImages.Except(images).ToList())
				{
					image.Variants.CollectionChanged -= OnVariantsChanged;
					m_watchedImages.Remove(image);
				}
				m_images = images;
				m_imageSet = new HashSet<IImage>(images);
				// Variants follow image order, and within an image their own order.
				m_variants = images.SelectMany(i => i.Variants).ToList();
				m_dirty = false;
			}
		}

		private void Invalidate(bool argImages)
		{
			lock (m_lock)
			{
				// Only the flag is set under the lock; the events are raised after it is released,
				// and the lists are rebuilt on the next read.
				m_dirty = true;
			}
			if (argImages)
			{
				ImagesReset?.Invoke(this, EventArgs.Empty);
			}
			VariantsReset?.Invoke(this, EventArgs.Empty);
		}

		private void OnStacksChanged(object argSender, NotifyCollectionChangedEventArgs argE) => Invalidate(true);

		private void OnStackImagesChanged(object argSender, NotifyCollectionChangedEventArgs argE) => Invalidate(true);

		/// <summary>
		/// A variant change leaves the image list as it is, so only VariantsReset is raised.
		/// </summary>
		private void OnVariantsChanged(object argSender, NotifyCollectionChangedEventArgs argE) => Invalidate(false);
	}
}
