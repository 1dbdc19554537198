using System;
using System.Collections;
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
    /// </summary>
    internal class StackSlim : Stack
    {
        [CanBeNull]
        protected BriviVelImage m_image;

        /// <summary>
        /// Registering in the image's stack list and subscribing to Deleted ties this stack's
        /// lifetime to the image until RemoveImage or Dispose.
        /// </summary>
        public StackSlim(ICollection argOwner, BriviVelImage argImage, [CanBeNull] ImageCollectionLinkData argImageCollectionLinkData)
            : base(argOwner, argImageCollectionLinkData)
        {
            m_image = argImage ?? throw new ArgumentNullException(nameof(argImage));
            argImage.Deleted +=  OnImageDeleted;
            argImage.StacksInternal.Add(this);
        }

        private void OnImageDeleted(object argSender, EventArgs argEventArgs)
        {
            // After removal m_image is null, so a second Deleted event finds no match and does
            // nothing.
            RemoveImage(m_image);
        }

        public override bool RemoveImage(BriviVelImage argImage)
        {
            if (argImage == null) 
                return false;
            // Only the one held image can be removed; any other returns false without notifying.
            if (argImage != m_image) 
                return false;
            
            argImage.StacksInternal.Remove(this);
            argImage.Deleted -= OnImageDeleted;
            // Cleared before notifying, so listeners reading Images already see an empty list.
            m_image = null;
            
            NotifyImageCollectionChange(NotifyCollectionChangedAction.Remove, argImage);
            return true;
        }

        public override IReadOnlyList<BriviVelImage> Images
        {
            get
            {
                if (m_image == null)
                    return Array.Empty<BriviVelImage>();
                
                // A new array each call, so callers cannot change the held image through it.
                return new [] {m_image};
            }
        }

        public override void Dispose()
        {
            if (m_image != null)
            {
                m_image.Deleted -= OnImageDeleted;
            }
            // Dispose does not remove the stack from the image's stack list.
            m_image = null;
        }
    }
}
