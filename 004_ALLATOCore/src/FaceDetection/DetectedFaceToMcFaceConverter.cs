/*
 * Converts a face detection between the native record, which stores its box by top-left corner,
 * and McFace, which stores it by center. Both directions copy the five landmark points, the head
 * point, confidence, importance and face size ratio field by field, and only the box position is
 * recomputed.
 */
using GARTARO.ModelCoreWrapper;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.FaceDetection;

public static class DetectedFaceToMcFaceConverter
{
    /// <summary>
    /// Moves the corner to the center by adding half the width and height. For example, top-left
    /// (10, 20) with size 40 × 60 gives a center of (30, 50).
    /// </summary>
    public static McFace DetectedFaceToMcFace(this ImgCore.ImgCoreDll.IC_DetectedFace argFace)
    {
        return new McFace(
            new CropRectangle(argFace.faceTopLeftX + argFace.faceWidth / 2,
                argFace.faceTopLeftY + argFace.faceHeight / 2,
                argFace.faceWidth,
                argFace.faceHeight),
            new ImmutablePoint(argFace.eye1X, argFace.eye1Y),
            new ImmutablePoint(argFace.eye2X, argFace.eye2Y),
            new ImmutablePoint(argFace.noseX, argFace.noseY),
            new ImmutablePoint(argFace.mouthLeftX, argFace.mouthLeftY),
            new ImmutablePoint(argFace.mouthRightX, argFace.mouthRightY),
            new ImmutablePoint(argFace.headX, argFace.headY),
            argFace.confidence,
            argFace.importance,
            argFace.faceSizeRatio
        );
    }

    /// <summary>
    /// Reverses the box step by subtracting half the size from the center. For example, center (30,
    /// 50) with size 40 × 60 gives top-left (10, 20). Every other value is copied across unchanged.
    /// </summary>
    public static ImgCore.ImgCoreDll.IC_DetectedFace McFaceToDetectedFace(this McFace argFace)
    {
        return new ImgCore.ImgCoreDll.IC_DetectedFace
        {
            faceTopLeftX = argFace.BoundingBox.CenterX - argFace.BoundingBox.Width / 2f,
            faceTopLeftY = argFace.BoundingBox.CenterY - argFace.BoundingBox.Height / 2f,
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
            importance = argFace.Importance,
            faceSizeRatio = argFace.FaceSizeRatio,
        };
    }
}
