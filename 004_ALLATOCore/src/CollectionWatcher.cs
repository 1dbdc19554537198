/*
 * Re-raises change notifications from three sources as three events: the collection's stack list,
 * each stack's images-changing event, and the variant list of each stack's image. The constructor
 * subscribes and watches the current stacks. OnStacksChanged keeps the subscriptions in step as
 * stacks come and go. Dispose detaches every subscription. m_stacks and m_images record what is
 * subscribed, so each handler is attached once and detached once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	/// <summary>
	/// Watches a collection's stacks, each stack's image and each image's variants, and reports
	/// their changes as StacksChanged, ImagesChanged and VariantsChanged until disposed.
	/// </summary>
	internal sealed class CollectionWatcher : IDisposable
	{
		private ICollection m_collection;
		/// <summary>
		/// Stacks holding an ImagesCollectionChanging subscription; HashSet.Add returning false is
		/// what keeps a stack from being subscribed twice.
		/// </summary>
		[NotNull] private readonly HashSet<IImagesStack> m_stacks = new HashSet<IImagesStack>();
		/// <summary>
		/// Records the image whose Variants list was subscribed, so that exact object is later
		/// unsubscribed, whatever the stack's Image is by then.
		/// </summary>
		[NotNull] private readonly Dictionary<IImagesStack, IImage> m_images = new Dictionary<IImagesStack, IImage>();

		public event NotifyCollectionChangedEventHandler StacksChanged;

		public event NotifyCollectionChangedEventHandler ImagesChanged;

		public event NotifyCollectionChangedEventHandler VariantsChanged;

		public CollectionWatcher([CanBeNull] ICollection argCollection)
		{
			m_collection = argCollection;
			// With a null collection nothing is subscribed, no event is ever raised and Dispose
			// returns at once.
			if (m_collection == null)
			{
				return;
			}
			m_collection.Stacks.CollectionChanged += OnStacksChanged;
			foreach (var stack in m_collection.Stacks.ToList())
			{
				Watch(stack);
			}
		}

		private void Watch(IImagesStack argStack)
		{
			if (argStack == null || !m_stacks.Add(argStack))
			{
				return;
			}
			argStack.ImagesCollectionChanging += OnImagesChanged;
			// The image is read only here, when the stack is first watched.
			var image = argStack.Image;
			if (image != null)
			{
				m_images[argStack] = image;
				image.Variants.CollectionChanged += OnVariantsChanged;
			}
		}

		private void Unwatch(IImagesStack argStack)
		{
			if (argStack == null || !m_stacks.Remove(argStack))
			{
				return;
			}
			argStack.ImagesCollectionChanging -= OnImagesChanged;
			if (m_images.TryGetValue(argStack, out var image))
			{
				image.Variants.CollectionChanged -= OnVariantsChanged;
				m_images.Remove(argStack);
			}
		}

		private void OnStacksChanged(object argSender, NotifyCollectionChangedEventArgs argE)
		{
			if (argE.Action == NotifyCollectionChangedAction.Reset)
			{
				// A reset carries no item lists, so m_stacks is compared with the current stacks.
				// Stacks no longer present are unwatched, then every current stack goes through
				// Watch, which skips those already held. ToList copies m_stacks because Unwatch
				// removes from it inside the loop.
				foreach (var stack in m_stacks.ToList().Except(m_collection.Stacks))
				{
					Unwatch(stack);
				}
				foreach (var stack in m_collection.Stacks.ToList())
				{
					Watch(stack);
				}
			}
			else
			{
				// Old items are unwatched before new ones are watched, so a Move or Replace that
				// lists the same stack on both sides ends up subscribed once.
				foreach (var stack in argE.OldItems?.OfType<IImagesStack>() ?? Enumerable.Empty<IImagesStack>())
				{
					Unwatch(stack);
				}
				foreach (var stack in argE.NewItems?.OfType<IImagesStack>() ?? Enumerable.Empty<IImagesStack>())
				{
					Watch(stack);
				}
			}
			// Raised only after the subscriptions match the new list.
			StacksChanged?.Invoke(argSender, argE);
		}

		private void OnImagesChanged(object argSender, NotifyCollectionChangedEventArgs argE)
		{
			// Only a Remove drops the recorded image's variants subscription; the stack stays in
			// m_stacks, so a later Watch of it does nothing.
			if (argSender is IImagesStack stack && argE.Action == NotifyCollectionChangedAction.Remove && m_images.TryGetValue(stack, out var image))
			{
				image.Variants.CollectionChanged -= OnVariantsChanged;
				m_images.Remove(stack);
			}
			ImagesChanged?.Invoke(argSender, argE);
		}

		private void OnVariantsChanged(object argSender, NotifyCollectionChangedEventArgs argE)
		{
			VariantsChanged?.Invoke(argSender, argE);
		}

		public void Dispose()
		{
			if (m_collection == null)
			{
				return;
			}
			m_collection.Stacks.CollectionChanged -= OnStacksChanged;
			// ToList copies the set because Unwatch removes each stack from it.
			foreach (var stack in m_stacks.ToList())
			{
				Unwatch(stack);
			}
			// With the collection cleared, a second Dispose stops at the null check.
			m_collection = null;
		}
	}
}
