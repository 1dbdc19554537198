using System;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.SideCarHandling
{
  /// <summary>
  /// Represents a sidecar handler that is associated with an image.
  /// </summary>
  /// <seealso cref="ALLATO.Core.SideCarHandling.SideCarHandler" />
  public abstract class SideCarHandlerWithImage : SideCarHandler
  {
    /// <summary>
    /// Reference to an image that this instance is handling sidecars for.
    /// </summary>
    [NotNull]
    protected readonly WeakReference<ICoreImage> WeakImg;

    /// <summary>
    /// The image.
    /// </summary>
    protected ICoreImage Img
    {
      get
      {
        // The image may have been collected since construction, so callers must expect null here;
        // the handler never keeps the image alive.
        if (!WeakImg.TryGetTarget(out var img))
        {
          return null;
        }
        return img;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SideCarHandlerWithImage" /> class.
    /// </summary>
    /// <param name="argImg">The arg img.</param>
    /// <exception cref="System.NullReferenceException">argImg</exception>
    protected SideCarHandlerWithImage([NotNull] ICoreImage argImg)
    {
      // A null image is rejected up front, so the weak reference always starts with a target.
      if (argImg == null)
      {
        throw new NullReferenceException(nameof(argImg));
      }

            WeakImg = new WeakReference<ICoreImage>(argImg);
    }
  }
}
