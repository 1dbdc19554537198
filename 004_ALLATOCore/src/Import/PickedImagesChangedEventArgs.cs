/*
 * Event arguments carrying the read-only collection of updated images given at construction.
 */
using System;
using System.Collections.Generic;

namespace ALLATO.Core.Import
{
    public class PickedImagesChangedEventArgs : EventArgs
    {
        public PickedImagesChangedEventArgs(IReadOnlyCollection<IImage> argUpdatedImages)
        {
            UpdatedImages = argUpdatedImages;
        }

        public IReadOnlyCollection<IImage> UpdatedImages { get; }
    }
}
