namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// How the lens geometry correction fits the crop.
    /// </summary>
    public enum SetCropType
    {
        FreeTransform,
        Orthogonal,
        OrthogonalLandscape,
        OrthogonalPortrait,
        OrthogonalUseCallbackLandscape,
        OrthogonalUseCallbackPortrait
    }
}
