namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// Names one arrow of a clone or heal mask; the number is what the engine's draw parameters
/// carry as the cover arrow id.
/// </summary>
public readonly struct MaskArrowId : IEquatable<MaskArrowId>
{
    public MaskArrowId(int argId)
    {
        Id = argId;
    }

    public int Id { get; }

    /// <summary>
    /// Arrows are numbered from 1, so the default id names no arrow.
    /// </summary>
    public bool IsUndefined => Id == 0;

    public bool Equals(MaskArrowId argOther) => Id == argOther.Id;

    public override bool Equals(object argObj) => argObj is MaskArrowId other && Equals(other);

    public override int GetHashCode() => Id;

    public static bool operator ==(MaskArrowId argA, MaskArrowId argB) => argA.Id == argB.Id;

    public static bool operator !=(MaskArrowId argA, MaskArrowId argB) => argA.Id != argB.Id;

    public override string ToString() => Id.ToString();
}
