using System.Drawing;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A face found on an image for retouching: its box, the points of its eyes, nose, mouth corners and head, and the detector's confidence, importance and size ratio.
    /// </summary>
    public readonly struct McRetouchingFace
    {
        public McRetouchingFace(RectangleF argBoundingBox, ImmutablePoint argEye1, ImmutablePoint argEye2, ImmutablePoint argNose,
            ImmutablePoint argMouthLeft, ImmutablePoint argMouthRight, ImmutablePoint argHead,
            float argConfidence, float argImportance, float argFaceSizeRatio)
        {
            BoundingBox = argBoundingBox;
            Eye1 = argEye1;
            Eye2 = argEye2;
            Nose = argNose;
            MouthLeft = argMouthLeft;
            MouthRight = argMouthRight;
            Head = argHead;
            Confidence = argConfidence;
            Importance = argImportance;
            FaceSizeRatio = argFaceSizeRatio;
        }

        public RectangleF BoundingBox { get; }

        public ImmutablePoint Eye1 { get; }

        public ImmutablePoint Eye2 { get; }

        public ImmutablePoint Nose { get; }

        public ImmutablePoint MouthLeft { get; }

        public ImmutablePoint MouthRight { get; }

        public ImmutablePoint Head { get; }

        public float Confidence { get; }

        public float Importance { get; }

        public float FaceSizeRatio { get; }
    }
}
