/*
 * Idle is value zero, so a default PanoramaState is Idle.
 */
namespace ALLATO.Core.MultiImaging
{
    /// <summary>
    /// PanoramaState
    /// </summary>
    public enum PanoramaState
    {
        Idle,
        AddingImages,
        GeneratingPreview,
        StitchingToFile
    };
}
