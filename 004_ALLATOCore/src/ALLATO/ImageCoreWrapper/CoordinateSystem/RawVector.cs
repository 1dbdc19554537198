namespace ALLATO.ImageCoreWrapper.CoordinateSystem;

/// <summary>
/// An offset in raw pixel space, e.g. how far a mask is panned.
/// </summary>
public readonly struct RawVector
{
    public RawVector(float argDx, float argDy)
    {
        Dx = argDx;
        Dy = argDy;
    }

    public float Dx { get; }

    public float Dy { get; }

    public override string ToString() => $"RawVector({Dx}, {Dy})";
}
