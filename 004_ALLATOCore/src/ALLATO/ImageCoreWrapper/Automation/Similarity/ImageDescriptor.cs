namespace ALLATO.ImageCoreWrapper.Automation.Similarity;

/// <summary>
/// The engine's fingerprint of an image, kept with a saved look so the look whose reference image
/// is most alike can be found again. Nothing here reads into it; it is handed back to the engine.
/// </summary>
public sealed class ImageDescriptor
{
}
