namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// How an arrow is drawn: a heal path shows a dab arrow, a clone path an add arrow.
/// </summary>
public enum MaskArrowType
{
    Dab,
    Add
}
