/*
 * Extension methods copy face detection data field by field between IC_DetectedFace and
 * McFaceInfo, in both directions. Each direction carries the same set of values: the bounding box,
 * the six landmark points (two eyes, nose, two mouth corners and head), confidence, importance and
 * face size ratio. A value can be converted one way and back with the same fields in the same
 * slots.
 */
using System.Drawing;
using static ImgCore.ImgCoreDll;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching;
/// <summary>
/// Contains methods for converting between different face info objects
/// </summary>
public static class McFaceInfoHelper
{
    /// <summary>
    /// Converts IC_DetectedFace into McFaceInfo
    /// </summary>
    /// <param name="argFace">The IC_DetectedFace</param>
    /// <returns>the McFaceInfo</returns>
    public static McFaceInfo ToMcFaceInfo(this IC_DetectedFace argFace)
    {
        // The rectangle is built from the top-left corner plus width and height. For example, a
        // face at (10, 20) sized 30 by 40 gives a box spanning 10 to 40 horizontally and 20 to 60
        // vertically.
        return new McFaceInfo(new RectangleF(argFace.faceTopLeftX, argFace.faceTopLeftY, argFace.faceWidth, argFace.faceHeight),
            new ImmutablePoint(argFace.eye1X, argFace.eye1Y),
            new ImmutablePoint(argFace.eye2X, argFace.eye2Y),
            new ImmutablePoint(argFace.noseX, argFace.noseY),
            new ImmutablePoint(argFace.mouthLeftX, argFace.mouthLeftY),
            new ImmutablePoint(argFace.mouthRightX, argFace.mouthRightY),
            new ImmutablePoint(argFace.headX, argFace.headY),
            argFace.confidence,
            argFace.importance,
            argFace.faceSizeRatio);
    }

    /// <summary>
    /// Converts a McFaceInfo into an IC_DetectedFace
    /// </summary>
    /// <param name="argFace">The McFaceInfo</param>
    /// <returns>the IC_DetectedFace</returns>
    public static IC_DetectedFace ToIcDetectedFace(this McFaceInfo argFace)
    {
        // Left and Top of the bounding box become the top-left corner, which mirrors the mapping
        // in ToMcFaceInfo. Eye1 and Eye2 keep their order.
        return new IC_DetectedFace
        {
            faceTopLeftX = argFace.BoundingBox.Left,
            faceTopLeftY = argFace.BoundingBox.Top,
            faceWidth = argFace.BoundingBox.Width,
            faceHeight = argFace.BoundingBox.Height,
            eye1X = argFace.Eye1.X,
            eye1Y = argFace.Eye1.Y,
            eye2X = argFace.Eye2.X,
            eye2Y = argFace.Eye2.Y,
            noseX = argFace.Nose.X,
            noseY = argFace.Nose.Y,
            mouthLeftX = argFace.MouthLeft.X,
            mouthLeftY = argFace.MouthLeft.Y,
            mouthRightX = argFace.MouthRight.X,
            mouthRightY = argFace.MouthRight.Y,
            headX = argFace.Head.X,
            headY = argFace.Head.Y,
            confidence = argFace.Confidence,
            faceSizeRatio = argFace.FaceSizeRatio,
            importance = argFace.Importance
        };
    }
}
