namespace ALLATO.ImageCoreWrapper.MultiImaging;

/// <summary>
/// The projection a panorama is stitched onto.
/// </summary>
public enum WarpType
{
    Spherical,
    Cylindrical,
    Planar
}
