namespace ALLATO.Core.ModelEntities.Internals
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Runtime.CompilerServices;
    using ALLATO.Framework;
    using ALLATO.Framework.Extensions;
using GARTARO.ResharperAnnotations;


    /// <summary>
    /// Provides the value of an unset manual sort index.
    /// Holds the same value as <see cref="Stack.ManualSortUnsetIndex"/>.
    /// </summary>
    public class StackManualSortUnsetIndex
    {
        /// <summary>
        /// A manualsort index is unset at -1.
        /// </summary>
        public const int ManualSortUnsetIndex = -1;
    }


    /// <summary>
    /// A single image in the context of one collection, plus its per-collection sort and expanded
    /// state. It registers itself with the image and follows the image's Deleted event until it is
    /// removed or disposed.
    /// </summary>
    internal class Stack : IImagesStack, IDisposable
    {
        /// <summary>
        /// Value of <see cref="ManualSortIndex"/> when no collection properties are available.
        /// </summary>
        public const int ManualSortUnsetIndex = -1;

        /// <summary>
        /// Properties of the stack depending on its collection
        /// </summary>
        internal ImageCollectionProperties ImageProperties;


        /// <summary>
        /// The image belonging to this stack, null once the image has been removed
        /// </summary>
        [CanBeNull] protected IInternalImage m_image;


        /// <param name="argOwner">Reference to collection to which the properties apply.</param>
        /// <param name="argImage">Reference to image. See problem described in constructor of inherited class <see cref="StackPersistable"/></param>
        /// <param name="argImageCollectionProperties">Data holding the properties of stack depending on collection</param>
        public Stack(ICollection argOwner, IInternalImage argImage, [CanBeNull] ImageCollectionProperties argImageCollectionProperties = null)
        {
            // Collection may be null; derived stacks check for that before subscribing to it.
            Collection = argOwner;
            // A null image is rejected here, so m_image only becomes null through RemoveImage or
            // Dispose.
            m_image = argImage ?? throw new ArgumentNullException(nameof(argImage));
            ImageProperties = argImageCollectionProperties;
            m_image.Deleted += OnImageDeleted;

            // The image keeps a list of its stacks. DetachFromImage removes this entry again, so
            // the add and the remove must stay paired.
            m_image.StacksInternal.Add(this);
        }


        private void OnImageDeleted(object argSender, EventArgs argEventArgs)
        {
            // The handler is unsubscribed before m_image is cleared, so getting here without an
            // image means a late or concurrent event.
            if (m_image == null)
            {
                // if we get an event for an image that was already removed, we have a major issue.
                // Failing right away gives us a chance to figure out and track down the cause (assuming this triggers in a debugger).
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Unknown, $"OnImageDeleted handler executed but underlying image is null - threading issue?");
                return;
            }

            RemoveImage();
        }


        /// <summary>
        /// Collection owning this stack.
        /// </summary>
        public ICollection Collection { get; }


        /// <summary>
        /// <see cref="IImagesStack.Image" />
        /// </summary>
        [CanBeNull]
        public virtual IImage Image
        {
            get { return m_image; }
        }


        /// <summary>
        /// The image of the stack as <see cref="IInternalImage"/>.
        /// </summary>
        internal IInternalImage ImageInternal
        {
            // Goes through the virtual Image, so a derived stack that hides its image also yields
            // null here.
            get { return Image as IInternalImage; }
        }


        /// <summary>
        /// <see cref="IImagesStack.Collection" />
        /// </summary>
        ISimpleCollection IImagesStack.Collection
        {
            get { return Collection; }
        }


        /// <summary>
        /// <see cref="ImageCollectionProperties.IsExpanded" />
        /// </summary>
        public bool Expanded
        {
            get
            {
                if (ImageProperties == null)
                {
                    // Without collection properties, a stack reads as collapsed and ignores
                    // writes.
                    return false;
                }

                return ImageProperties.IsExpanded;
            }
            set
            {
                if (ImageProperties == null)
                {
                    return;
                }

                // The event only fires on an actual change. The write below is persisted by
                // ImageCollectionProperties.
                if (ImageProperties.IsExpanded == value)
                {
                    return;
                }
                
                ImageProperties.IsExpanded = value;
                PropertyChanged.RaiseEvent(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Expanded)));
            }
        }


        /// <summary>
        /// <see cref="ImageCollectionProperties.ManualSortingIndex" />
        /// </summary>
        public long ManualSortIndex
        {
            get
            {
                if (ImageProperties == null)
                {
                    // -1 means no manual position. Writes are dropped while no properties exist.
                    return ManualSortUnsetIndex;
                }

                return ImageProperties.ManualSortingIndex;
            }
            set
            {
                if (ImageProperties == null)
                {
                    return;
                }

                if (ImageProperties.ManualSortingIndex == value)
                {
                    return;
                }
                
                ImageProperties.ManualSortingIndex = value;
                PropertyChanged.RaiseEvent(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(this.ManualSortIndex)));
            }
        }


        /// <summary>
        /// Removes the image from the stack. Automatically fires event about removal to all subscribers.
        /// </summary>
        public virtual bool RemoveImage()
        {
            // Detach first, then clear the field, then notify with the old image. Handlers see the
            // stack already empty but still learn which image left. Returns false when there was
            // no image, and then nothing is raised.
            if (DetachFromImage())
            {
                IInternalImage oldImage = m_image;
                m_image = null;
                NotifyImageCollectionChange(NotifyCollectionChangedAction.Remove, oldImage);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Occurs when the ImageCollection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ImagesCollectionChanged;

        /// <summary>
        /// Occurs when the ImageColllection is about to change.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ImagesCollectionChanging;

        /// <summary>IImagesStack implementation.</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies changes of the <see cref="m_image"/> Property
        /// </summary>
        protected void NotifyImageCollectionChange(NotifyCollectionChangedAction action, IImage img)
        {
            // Changing is always raised before Changed, each with the same action and image.
            ImagesCollectionChanging.RaiseEvent(this, new NotifyCollectionChangedEventArgs(action, img));  // ImageCollection is about to change
            ImagesCollectionChanged.RaiseEvent(this, new NotifyCollectionChangedEventArgs(action, img));    // ImageCollection has changed
        }


        /// <summary>
        /// Disposes all resources used by this object. 
        /// </summary>
        public virtual void Dispose()
        {
            // Unlike RemoveImage, disposing raises no collection events.
            DetachFromImage();
            m_image = null;
        }


        private bool DetachFromImage()
        {
            if (m_image != null)
            {
                m_image.StacksInternal.Remove(this);
                m_image.Deleted -= OnImageDeleted;
                return true;
            }
            return false;
        }
    }
}
