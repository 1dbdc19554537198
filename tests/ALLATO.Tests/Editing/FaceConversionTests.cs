/*
 * Converts a detected face from the engine's struct to the model's McFace and back, checking the
 * box arithmetic. The struct stores the top-left corner, while the model stores the centre.
 */
using ALLATO.Core.FaceDetection;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class FaceConversionTests
{
    [Fact]
    public void DetectedFaceBoxIsCentredInTheModelAndComesBack()
    {
        var detected = new ImgCoreDll.IC_DetectedFace
        {
            faceTopLeftX = 100, faceTopLeftY = 40, faceWidth = 60, faceHeight = 80,
            eye1X = 115, eye1Y = 70, eye2X = 145, eye2Y = 70, noseX = 130, noseY = 90,
            mouthLeftX = 118, mouthLeftY = 105, mouthRightX = 142, mouthRightY = 105, headX = 130, headY = 30,
            confidence = 0.9f, importance = 0.5f, faceSizeRatio = 0.1f
        };

        var face = detected.DetectedFaceToMcFace();
        // The centre is the top-left corner plus half the size: 100 + 60/2 = 130 and 40 + 80/2 =
        // 80; width and height pass through unchanged.
        Assert.Equal((130f, 80f, 60f, 80f), (face.BoundingBox.CenterX, face.BoundingBox.CenterY, face.BoundingBox.Width, face.BoundingBox.Height));

        var back = face.McFaceToDetectedFace();
        // The reverse subtracts half the size (130 − 30 = 100, 80 − 40 = 40), and landmarks and
        // confidence come back as given.
        Assert.Equal((100f, 40f, 60f, 80f), (back.faceTopLeftX, back.faceTopLeftY, back.faceWidth, back.faceHeight));
        Assert.Equal((115f, 70f, 142f, 105f, 0.9f), (back.eye1X, back.eye1Y, back.mouthRightX, back.mouthRightY, back.confidence));
    }
}
