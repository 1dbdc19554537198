/*
 * A point in raw pixel space, with conversions to the drawing and engine point types and
 * arithmetic with RawVector: subtracting two points gives the offset between them, and adding an
 * offset moves a point. Equality compares both coordinates exactly.
 */
using System.Drawing;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.CoordinateSystem;

/// <summary>
/// A point in the raw image's pixel space, before crop, rotation, keystone and flips. Like
/// <see cref="PointF"/>, the origin doubles as the empty value.
/// </summary>
public readonly struct RawCoordinate : IEquatable<RawCoordinate>
{
    /// <summary>
    /// Empty is (0, 0), so a real point at the origin also reads as IsEmpty.
    /// </summary>
    public static readonly RawCoordinate Empty = default;

    public RawCoordinate(float argX, float argY)
    {
        X = argX;
        Y = argY;
    }

    /// <summary>
    /// Double inputs are narrowed to float, so precision beyond about seven significant digits is
    /// lost.
    /// </summary>
    public RawCoordinate(double argX, double argY) : this((float)argX, (float)argY)
    {
    }

    public float X { get; }

    public float Y { get; }

    public bool IsEmpty => X == 0f && Y == 0f;

    public PointF ToDrawingPointF() => new PointF(X, Y);

    public IC_POINTF ToIcPointF() => new IC_POINTF { x = X, y = Y };

    /// <summary>
    /// For example, Raw(10, 5) - Raw(4, 2) gives RawVector(6, 3), and adding that back to Raw(4, 2)
    /// returns Raw(10, 5).
    /// </summary>
    public static RawVector operator -(RawCoordinate argA, RawCoordinate argB) => new RawVector(argA.X - argB.X, argA.Y - argB.Y);

    public static RawCoordinate operator +(RawCoordinate argPoint, RawVector argOffset) => new RawCoordinate(argPoint.X + argOffset.Dx, argPoint.Y + argOffset.Dy);

    /// <summary>
    /// float.Equals treats NaN as equal to NaN, so the == operator below does too.
    /// </summary>
    public bool Equals(RawCoordinate argOther) => X.Equals(argOther.X) && Y.Equals(argOther.Y);

    public override bool Equals(object argObj) => argObj is RawCoordinate other && Equals(other);

    /// <summary>
    /// X is multiplied by 397 before mixing, so swapped coordinates usually hash differently.
    /// </summary>
    public override int GetHashCode() => (X.GetHashCode() * 397) ^ Y.GetHashCode();

    public static bool operator ==(RawCoordinate argA, RawCoordinate argB) => argA.Equals(argB);

    public static bool operator !=(RawCoordinate argA, RawCoordinate argB) => !argA.Equals(argB);

    public override string ToString() => $"Raw({X}, {Y})";
}
