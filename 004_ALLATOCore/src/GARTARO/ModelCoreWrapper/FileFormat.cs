/*
 * Lists output file formats; Tiff is another name for Tif, with the same value, so the two compare
 * equal.
 */
namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Output file format.
    /// </summary>
    public enum FileFormat
    {
        NoChange,
        Jpg,
        JpgQp,
        Tif,
        Png,
        Psd,
        Psb,
        Dng,
        QuickProof,
        Tiff = Tif
    }
}
