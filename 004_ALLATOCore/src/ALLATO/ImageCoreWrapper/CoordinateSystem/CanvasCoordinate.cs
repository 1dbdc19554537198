using System.Drawing;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.CoordinateSystem;

/// <summary>
/// A point on the canvas, the image after crop, rotation, keystone and flips. Kept apart from
/// <see cref="RawCoordinate"/> so the two spaces cannot be mixed up.
/// </summary>
public readonly struct CanvasCoordinate : IEquatable<CanvasCoordinate>
{
    public static readonly CanvasCoordinate Empty = default;

    public CanvasCoordinate(float argX, float argY)
    {
        X = argX;
        Y = argY;
    }

    public float X { get; }

    public float Y { get; }

    public bool IsEmpty => X == 0f && Y == 0f;

    public PointF ToDrawingPointF() => new PointF(X, Y);

    public IC_POINTF ToIcPointF() => new IC_POINTF { x = X, y = Y };

    public bool Equals(CanvasCoordinate argOther) => X.Equals(argOther.X) && Y.Equals(argOther.Y);

    public override bool Equals(object argObj) => argObj is CanvasCoordinate other && Equals(other);

    public override int GetHashCode() => (X.GetHashCode() * 397) ^ Y.GetHashCode();

    public static bool operator ==(CanvasCoordinate argA, CanvasCoordinate argB) => argA.Equals(argB);

    public static bool operator !=(CanvasCoordinate argA, CanvasCoordinate argB) => !argA.Equals(argB);

    public override string ToString() => $"Canvas({X}, {Y})";
}
