using System;
using System.Drawing;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A face found on an image for retouching: its box, the points of its eyes, nose, mouth corners and head, and the detector's confidence, importance and size ratio.
    /// A layer without a face holds none (null); two faces are equal when all their values are.
    /// </summary>
    public sealed class McRetouchingFace : IEquatable<McRetouchingFace>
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

        public bool Equals(McRetouchingFace argOther)
        {
            return argOther != null
                   && BoundingBox == argOther.BoundingBox && Eye1.Equals(argOther.Eye1) && Eye2.Equals(argOther.Eye2)
                   && Nose.Equals(argOther.Nose) && MouthLeft.Equals(argOther.MouthLeft) && MouthRight.Equals(argOther.MouthRight)
                   && Head.Equals(argOther.Head) && Confidence.Equals(argOther.Confidence) && Importance.Equals(argOther.Importance)
                   && FaceSizeRatio.Equals(argOther.FaceSizeRatio);
        }

        public override bool Equals(object argObj)
        {
            return Equals(argObj as McRetouchingFace);
        }

        public override int GetHashCode()
        {
            return BoundingBox.GetHashCode() ^ Head.GetHashCode() ^ Confidence.GetHashCode();
        }
    }
}
