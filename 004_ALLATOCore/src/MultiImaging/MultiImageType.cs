namespace ALLATO.Core.MultiImaging
{
    /// <summary>
    /// Supported/known mutli image types.
    /// </summary>
    public enum MultiImageType
    {
        /// <summary>
        /// Value stored as 0; the values must keep their order because they are numbered
        /// implicitly.
        /// </summary>
        HDR = 0,
        Panorama
    }
}
