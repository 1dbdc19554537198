namespace ALLATO.Core
{
    /// <summary>
    /// Provides access to the functionality in ImgCore (contained in <c>ImageCoreImgCore.dll</c>) for the
    /// function <c>IC_MaskRefine</c>.
    /// </summary>
    public interface IRefineMaskOperation
    {
        /// <summary>
        /// Returns false if the radius is out of range or the refinement fails.
        /// </summary>
        bool RefineMask(float argRadius);
        void RevertMaskToOriginal();
    }
}
