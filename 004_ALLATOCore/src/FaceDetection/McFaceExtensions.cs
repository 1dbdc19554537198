/*
 * Turns McFace landmarks into WPF points: the center of the bounding box, or one of the two eyes
 * picked by its distance from the nose.
 */
namespace ALLATO.Core.FaceDetection
{
    using System.Windows;
    using ALLATO.ModelEntities;
    using GARTARO.ModelCoreWrapper;

    public static class McFaceExtensions
    {
        public static Point FaceCenter(this McFace argFace)
        {
            return new Point(argFace.BoundingBox.CenterX, argFace.BoundingBox.CenterY);
        }

        public static Point GetNearestEyeCenter(this McFace argFace)
        {
            Point eye1 = new(argFace.Eye1.X, argFace.Eye1.Y);
            Point eye2 = new(argFace.Eye2.X, argFace.Eye2.Y);
            Point nose = new(argFace.Nose.X, argFace.Nose.Y);

            Vector point1 = Point.Subtract(nose, eye1);
            Vector point2 = Point.Subtract(nose, eye2);
            double d1 = point1.Length;
            double d2 = point2.Length;

            // Returns the eye farther from the nose, and eye2 on a tie; with the nose at (0,0),
            // eye1 at (3,4) (distance 5) and eye2 at (1,0) (distance 1), it returns eye1.
            return d1 > d2 ? eye1 : eye2;
        }
    }
}
