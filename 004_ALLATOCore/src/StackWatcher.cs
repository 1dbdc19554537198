using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core
{
	/// <summary>
	/// Registers handlers to react changes on stack or image and
	/// notifies any other object about these changes.
	/// </summary>
	internal sealed class StackWatcher : Disposable
	{
		/// <summary>
		/// Constructs a watcher for the given stack.
		/// </summary>
		/// <param name="stack">The stack this is a watcher.</param>
		public StackWatcher(IImagesStack stack)
		{
			// The stack is kept so that a Reset can re-read the full image list and disposal can
			// unwatch the current images.
			this.stack = stack;
			Watch(stack.Images);
			// Hooked to the Changing event, so per-image watchers are adjusted before listeners
			// see the change.
			stack.ImagesCollectionChanging += OnImagesChanging;
		}

		private void Watch(IEnumerable list)
		{
			foreach (IImage image in list)
			{
				ImageWatcher imageWatcher = new ImageWatcher(image);
				imageWatcher.VariantsChanged += NotifyVariantsChanged;
				// Dictionary.Add throws if the same image is watched twice, so every image may
				// appear at most once across Watch calls.
				watchers.Add(image, imageWatcher);
			}
		}

		private void Unwatch(IEnumerable list)
		{
			foreach (IImage image in list)
			{
				ImageWatcher imageWatcher;
				// Images that were never watched are skipped, so unwatching is harmless for
				// unknown or already removed images.
				if (watchers.TryGetValue(image, out imageWatcher))
				{
					imageWatcher.VariantsChanged -= NotifyVariantsChanged;
					watchers.Remove(image);
					// The handler is detached before disposal, so a disposed watcher can no longer
					// forward variant changes.
					imageWatcher.Dispose();
				}
			}
		}

		private void OnImagesChanging(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					Watch(e.NewItems);
					break;
				case NotifyCollectionChangedAction.Remove:
					Unwatch(e.OldItems);
					break;
				case NotifyCollectionChangedAction.Replace:
					Unwatch(e.OldItems);
					Watch(e.NewItems);
					break;
				case NotifyCollectionChangedAction.Reset:
					// The keys are copied first because Unwatch removes entries, and removing from
					// a dictionary while enumerating its Keys would throw.
					Unwatch(new List<IImage>(watchers.Keys));
					Watch(stack.Images);
					break;
			}
			// Listeners are told only after the watchers have been updated, for every action
			// including Move.
			NotifyImagesChanging(sender, e);
		}

		/// <summary>
		/// Notifies the collection of images was changed.
		/// </summary>
		public event NotifyCollectionChangedEventHandler ImagesChanged;

		/// <summary>
		/// Notifies the collection of images has been changed.
		/// </summary>
		/// <param name="sender">The originator of this event.</param>
		/// <param name="e">Event data.</param>
		private void NotifyImagesChanging(object sender, NotifyCollectionChangedEventArgs e)
		{
			ImagesChanged.RaiseEvent(sender, e);
		}

		/// <summary>
		/// Notifies the collection of variants was changed.
		/// </summary>
		public event NotifyCollectionChangedEventHandler VariantsChanged;

		/// <summary>
		/// Notifies the collection of variants has been changed.
		/// </summary>
		/// <param name="sender">The originator of this event.</param>
		/// <param name="e">Event data.</param>
		private void NotifyVariantsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			VariantsChanged.RaiseEvent(sender, e);
		}

		/// <summary>
		/// Disposes the managed resources.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			stack.ImagesCollectionChanging -= OnImagesChanging;
			// Only images still in the stack are unwatched; watchers for images no longer in
			// stack.Images stay in the dictionary.
			Unwatch(stack.Images);
			base.ReleaseManagedResources();
		}

		#region Private Data

		/// <summary>
		/// The full stack of images.
		/// (And their variants).
		/// </summary>
		private IImagesStack stack;

		/// <summary>
		/// The list of ImageWatchers for all images of this stack.
		/// </summary>
		private Dictionary<IImage, ImageWatcher> watchers = new Dictionary<IImage, ImageWatcher>();

		#endregion
	}
}
