using System.Collections.Generic;

using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Collection that is capable of consuming images imported by capture or import processes.
    /// Used to differentiate temporary collections used by imports and captures from real
    /// but temporary collections.
    /// </summary>
    public interface IImportedImageConsumerCollection:
        ICollection,
        ISimpleCollection
    {
        /// <summary>
        /// Receives an image produced by a capture or import process, which is what sets these
        /// collections apart from ordinary temporary ones.
        /// </summary>
        void AddImportedImage(IImage image);
    }
}
