using ImgCore;
using static ImgCore.ImgCoreDll;

namespace ALLATO.ImageCoreWrapper.FaceDetection;

/// <summary>
/// Faces in an image or a bitmap. Finding them is the engine's trained detector, which its
/// stand-in does not have, so no face is found.
/// </summary>
public static class FaceDetector
{
    public static IEnumerable<IC_DetectedFace> GetFaces(ImageCoreImageHandle argImage) => [];

    public static IEnumerable<IC_DetectedFace> GetFacesInBitmap(ImageCoreBitmapHandle argBitmap) => [];
}
