using ALLATO.ImageCoreWrapper.CoordinateSystem;

namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// One clone or heal arrow of a mask: pixels are taken at the source and laid down at the
/// destination. An arrow is a value; moving it yields a new one.
/// </summary>
public sealed class MaskArrow
{
    public MaskArrow(MaskArrowId argId, RawCoordinate argSourceCoordinate, RawCoordinate argDestinationCoordinate, MaskArrowType argType)
    {
        Id = argId;
        SourceCoordinate = argSourceCoordinate;
        DestinationCoordinate = argDestinationCoordinate;
        Type = argType;
    }

    public MaskArrowId Id { get; }

    public RawCoordinate SourceCoordinate { get; }

    public RawCoordinate DestinationCoordinate { get; }

    public MaskArrowType Type { get; }

    public MaskArrow WithPosition(RawCoordinate argSourceCoordinate, RawCoordinate argDestinationCoordinate) =>
        new MaskArrow(Id, argSourceCoordinate, argDestinationCoordinate, Type);

    public override string ToString() => $"Arrow {Id}: {SourceCoordinate} -> {DestinationCoordinate} ({Type})";
}
