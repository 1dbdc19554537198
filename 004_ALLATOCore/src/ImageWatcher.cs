using System.Collections.Specialized;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core
{
	/// <summary>
	/// Registers handlers to react on changes on variants and versions
	/// and notifies any other object about these changes.
	/// </summary>
	/// <remarks>
	/// Note: changes of master data are handled elswhere.
	/// </remarks>
	public sealed class ImageWatcher : Disposable
	{
		/// <summary>
		/// Constructs a watcher for the given image.
		/// </summary>
		/// <param name="image">The image assigned to this watcher.</param>
		public ImageWatcher(IImage image)
		{
			// The image must be an ICoreImage whose CoreVariants implements
			// INotifyCollectionChangedExt, otherwise the casts here throw InvalidCastException.
			this.image = image;
			((INotifyCollectionChangedExt)((ICoreImage)this.image).CoreVariants).CollectionChanged += NotifyVariantsChanged;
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
			// The sender is the variants collection that changed, not this watcher, so listeners
			// can tell which image's variants changed.
			VariantsChanged.RaiseEvent(sender, e);
		}

		/// <summary>
		/// Disposes the managed resources.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			((INotifyCollectionChangedExt)((ICoreImage)image).CoreVariants).CollectionChanged -= NotifyVariantsChanged;
			// The handler is removed before base disposal so the variants collection holds no
			// reference to this watcher afterwards.
			base.ReleaseManagedResources();
		}

		#region Private Data

		/// <summary>
		/// The image this is the watcher.
		/// </summary>
		private IImage image;

		#endregion
	}
}
