using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.Interfaces;

namespace ALLATO.ImageCoreWrapper;

/// <summary>
/// The engine's file checks as a service, so callers can be handed another one.
/// </summary>
public sealed class ImageCoreService : IImageCoreService
{
    public bool CanHandle(string argPath, out uint argFileClassification) =>
        ImageCoreImage.CanHandle(argPath, out argFileClassification);
}
