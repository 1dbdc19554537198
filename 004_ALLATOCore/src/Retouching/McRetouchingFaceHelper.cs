/*
 * Extension methods that convert between the native IC_DetectedFace record and the managed
 * McRetouchingFace, in both directions. Each copies, field by field, the face bounding box, six
 * landmark points (two eyes, nose, two mouth corners, head), confidence, importance and face size
 * ratio.
 */
using System.Drawing;
using static ImgCore.ImgCoreDll;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching;

public static class McRetouchingFaceHelper
{
    /// <summary>
    /// The box is built from its top-left corner plus size. For example, X=10, Y=20, width 50 and
    /// height 60 give a rectangle whose Right is 60 and Bottom is 80.
    /// </summary>
    public static McRetouchingFace ToMcRetouchingFace(this IC_DetectedFace argFace)
    {
        return new McRetouchingFace(
            new RectangleF(argFace.faceTopLeftX, argFace.faceTopLeftY, argFace.faceWidth, argFace.faceHeight),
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
    /// RectangleF.Left and Top equal its X and Y, so the corner written here is the same corner
    /// that ToMcRetouchingFace reads.
    /// </summary>
    public static IC_DetectedFace ToIcDetectedFace(this McRetouchingFace argFace)
    {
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
