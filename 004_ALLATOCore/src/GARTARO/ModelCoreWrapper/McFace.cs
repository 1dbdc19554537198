using ALLATO.Common.ImageCore;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A face the detector found on an image: its box (by its centre and size), the points of its
    /// eyes, nose, mouth corners and head, and the detector's confidence, importance and size
    /// ratio. Two faces are equal when all their values are.
    /// </summary>
    public readonly record struct McFace(
        CropRectangle BoundingBox,
        ImmutablePoint Eye1,
        ImmutablePoint Eye2,
        ImmutablePoint Nose,
        ImmutablePoint MouthLeft,
        ImmutablePoint MouthRight,
        ImmutablePoint Head,
        float Confidence,
        float Importance,
        float FaceSizeRatio);
}
