/*
 * Implements ICapabilities by forwarding each call unchanged to the static Caps checks.
 */
#pragma warning disable MA0048

namespace ALLATO.Core;

public class CapabilitiesProvider : ICapabilities
{
    public bool HasFeature(Feature argFeature) => Caps.Has(argFeature);
    public bool IsEditableImageType(int    argFileClassificationMask, string? argCameraMake)=> Caps.IsEditableImageType(argFileClassificationMask, argCameraMake);
}
