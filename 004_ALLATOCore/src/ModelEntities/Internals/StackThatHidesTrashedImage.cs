namespace ALLATO.Core.ModelEntities.Internals
{
    using System;
    using System.Collections.Specialized;
using GARTARO.ResharperAnnotations;


    /// <summary>
    /// Stack that reports its image as absent while the image is flagged trashed. It turns flag
    /// changes into Remove and Add notifications.
    /// </summary>
    internal class StackThatHidesTrashedImage : Stack
    {
        public StackThatHidesTrashedImage(ICollection argOwner, IInternalImage argImage, [CanBeNull] ImageCollectionProperties argImageCollectionProperties) : 
            base(argOwner, argImage, argImageCollectionProperties)
        {
            // The base constructor has already rejected a null image, so m_image is set here.
            m_image.HasTrashedFlagChanged += OnImageTrashedChanged;
        }


        private void OnImageTrashedChanged(object argSender, EventArgs argEventArgs)
        {
            if (m_image == null)
            {
                return;
            }

            // Only BriviVelImage senders are handled; any other sender is ignored.
            BriviVelImage img = argSender as BriviVelImage;
            if (img == null)
            {
                return;
            }

            if (m_image != img)
            {
                // should never happen - we are only subscribed to our own image.
                return;
            }

            if (img.HasTrashedFlag)
            {
                // some clients are not filtering the trashed images themselves, so we need to support them by properly emitting "IsTrashed changed" as a "remove" here.
                NotifyImageCollectionChange(NotifyCollectionChangedAction.Remove, img);
            }
            else
            {
                // This will likely make the stack appear again.
                NotifyImageCollectionChange(NotifyCollectionChangedAction.Add, img);
            }
        }


        public override bool RemoveImage()
        {
            if (m_image == null)
            {
                return false;
            }

            // Must unsubscribe before the base call, which clears m_image and would leave nothing
            // to unsubscribe from.
            m_image.HasTrashedFlagChanged -= OnImageTrashedChanged;
            return base.RemoveImage();
        }


        /// <inheritdoc cref="Stack.Image" />
        public override IImage Image
        {
            get
            {
                // hiding explanation: if an image is flagged trashed, we want to stop providing it to browsing clients. "Off limits".
                if (m_image == null || m_image.HasTrashedFlag)
                {
                    return null;
                }

                return base.Image;
            }
        }


        public override void Dispose()
        {
            if (m_image != null)
            {
                // Same order as RemoveImage: unsubscribe while m_image is still set, then let the
                // base detach and clear it.
                m_image.HasTrashedFlagChanged -= OnImageTrashedChanged;
            }
            base.Dispose();
        }

    }
}
