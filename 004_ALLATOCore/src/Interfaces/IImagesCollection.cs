/*
 * Extends image and document providers with a contract for checking and then performing image
 * additions and removals on a collection.
 */
using System.Collections.Generic;

namespace ALLATO.Core.Interfaces
{
  public interface IImagesCollection : IImagesProvider, IDocumentProvider
  {
    bool CanModifyImages { get; }

    bool CanReceiveDroppedExternalImages { get; }

    bool CanAddImages(IEnumerable<IImage> argImages);

    bool CanAddImagesImplicitly(IEnumerable<IImage> argImages);

    bool CanRemoveImages(IEnumerable<IImage> argImages);

    void AddImages(IEnumerable<IImage> argImages);

    void AddImage(IImage argImage);

    void RemoveImages(IEnumerable<IImage> argImages);

    /// <summary>
    /// Unlike the other checks, this one takes an array rather than an enumerable.
    /// </summary>
    bool CanCopyImages(IImage[] argImages);

    bool CanMoveImageImplicitly(IEnumerable<IImage> argImages);
  }
}
