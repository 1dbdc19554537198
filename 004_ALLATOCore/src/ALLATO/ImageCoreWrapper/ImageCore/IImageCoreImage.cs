using ImgCore;

namespace ALLATO.ImageCoreWrapper.ImageCore;

/// <summary>
/// An image opened in the engine, as the core model holds it: the engine handle and the colour
/// conversions that depend on the image's camera.
/// </summary>
public interface IImageCoreImage
{
    ImageCoreImageHandle Handle { get; }

    /// <summary>
    /// The image file's metadata as an XMP packet.
    /// </summary>
    string GetMetadataInXMPFormat();

    void ConvertTemperatureAndTintToRedGreenBlue(float argKelvin, float argTint, out float argRed, out float argGreen, out float argBlue);

    void ConvertRedGreenBlueToTemperatureAndTint(float argRed, float argGreen, float argBlue, out float argKelvin, out float argTint);
}
