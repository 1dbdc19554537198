using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals
{
    /// <summary>
    /// This is a class used for writing Tests.
    /// It emulates the StackExpandable, but is much faster since it doesn't
    /// call all collections and all images when a image is moved.
    /// It can only hold and internal image and doesn't have support for linking data.
    /// It hides the image if it is flagged as trash.
    /// </summary>
    internal class StackSlimThatHidesTrashedImage : StackSlim
    {
        public StackSlimThatHidesTrashedImage(
            ICollection argOwner,
            BriviVelImage argImage,
            [CanBeNull] ImageCollectionLinkData argImageCollectionLinkData)
            : base(argOwner, argImage, argImageCollectionLinkData)
        {
            // Subscribed after the base constructor, which has already thrown if the image was
            // null.
            m_image.HasTrashedFlagChanged += OnImageTrashedChanged;
        }

        private void OnImageTrashedChanged(object argSender, EventArgs argEventArgs)
        {
            // Guards against events arriving after removal or disposal.
            if (m_image == null)
                return;

            if (!(argSender is BriviVelImage image))
                return;

            if (m_image != image)
                return;

            // Trashing is reported as a removal and untrashing as an addition, matching what
            // Images returns.
            if (image.HasTrashedFlag)
            {
                NotifyImageCollectionChange(NotifyCollectionChangedAction.Remove, image);
                return;
            }

            NotifyImageCollectionChange(NotifyCollectionChangedAction.Add, image);
        }

        public override bool RemoveImage(BriviVelImage argImage)
        {
            // Unsubscribes before the base identity check, so passing another image also detaches
            // this handler from it, and null throws here.
            argImage.HasTrashedFlagChanged -= OnImageTrashedChanged;
            return base.RemoveImage(argImage);
        }

        public override IReadOnlyList<BriviVelImage> Images
        {
            get
            {
                // A trashed image is hidden, while the stack keeps holding it.
                if (m_image == null || m_image.HasTrashedFlag)
                    return Array.Empty<BriviVelImage>();

                return new[] { m_image };
            }
        }

        public override void Dispose()
        {
            if (m_image != null)
            {
                // Detached before base.Dispose clears m_image.
                m_image.HasTrashedFlagChanged -= OnImageTrashedChanged;
            }
            base.Dispose();
        }
    }
}
