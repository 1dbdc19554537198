/*
 * Finds faces in an image or bitmap through the native face detector and caches the converted
 * McFace results on the image. GetOrDetectFaces reuses the image's Faces when FacesCalculated is
 * already set. Otherwise it runs GetFaces once under a lock shared by all images, and stores the
 * result on that image.
 */
namespace ALLATO.Core.FaceDetection;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImgCore;
using static ImgCore.ImgCoreDll;
using GARTARO.ModelCoreWrapper;
public class FaceDetectionExecutor
{
    private static readonly object s_facesGetOrDetectLock = new();

    public static IEnumerable<IC_DetectedFace> GetFaces(ICoreImage argImage)
    {
        // An image with no native handle yields an empty sequence rather than a detector call.
        ImageCoreImageHandle? imageHandle = argImage?.Handle?.Handle;
        if (imageHandle == null)
        {
            return [];
        }

        return ImageCoreWrapper.FaceDetection.FaceDetector.GetFaces(imageHandle);
    }

    public static IReadOnlyList<McFace>? GetOrDetectFaces(ICoreImage argImage)
    {
        // This unlocked fast path returns cached faces without taking the shared lock.
        if (argImage.FacesCalculated && argImage.Faces != null)
        {
            return argImage.Faces;
        }

        lock (s_facesGetOrDetectLock)
        {
            // This check is repeated inside the lock, so a thread that waited there reuses faces
            // another thread stored, and detection is not run twice.
            if (argImage.FacesCalculated && argImage.Faces != null)
            {
                return argImage.Faces;
            }

            List<McFace>? detectedFaces = GetFaces(argImage).Select(argFace => DetectedFaceToMcFaceConverter.DetectedFaceToMcFace(argFace)).ToList();
            // Faces is assigned before FacesCalculated is set, so a reader that sees the flag also
            // finds the list.
            argImage.Faces = detectedFaces;
            argImage.FacesCalculated = true;

            return detectedFaces;
        }
    }

    public static IEnumerable<IC_DetectedFace> GetFacesInBitmap(Bitmap argBitmap)
    {
        IEnumerable<IC_DetectedFace> detectedFaces = [];
        if (argBitmap == null)
        {
            return detectedFaces;
        }

        using ALLATO.Common.ImageCore.ImageCoreBitmap? tempBitmap = new(argBitmap, true);
        using ImageCoreBitmapHandle? bitmapHandle = tempBitmap.Handle;
        // Without a bitmap handle the empty sequence is returned.
        if (bitmapHandle != null)
        {
            detectedFaces = ImageCoreWrapper.FaceDetection.FaceDetector.GetFacesInBitmap(bitmapHandle);
        }

        return detectedFaces;
    }
}
