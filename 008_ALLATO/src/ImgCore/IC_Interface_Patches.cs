using System.Reflection;

namespace ImgCore
{
    /// <summary>
    /// Ways to fit a mask to a new size: stretched directly, scaled freely, or scaled keeping the
    /// aspect ratio.
    /// </summary>
    [Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
    public enum IC_MaskReshapeMode
    {
        mrmDirect,
        mrmScaleFree,
        mrmScaleKeepAspectRatio,
        IC_MASK_RESHAPE_FIT,
        NoChecks
    }

    /// <summary>
    /// Transform applied to the destination after the mask is resized. Member order sets the
    /// underlying values, so reordering would change what the engine receives.
    /// </summary>
    [Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
    public enum IC_MaskReshapeTransform
    {
        /// <summary>
        /// no transformation to resized image (i.e. resize dst:=src)
        /// </summary>
        mrtNone,

        /// <summary>
        /// rotate 90 the destination image of the possible entire resized image (i.e. src is resized and copied rotate90(dst))
        /// </summary>
        mrtRotate90,


        /// <summary>
        /// rotate 180 the destination image of the possible entire resized image (i.e. src is resized and copied rotate180(dst))
        /// </summary>
        mrtRotate180,

        /// <summary>
        /// rotate 270 the destination image of the possible entire resized image (i.e. src is resized and copied rotate270(dst))
        /// </summary>
        mrtRotate270,

        /// <summary>
        /// flip horizontal
        /// </summary>
        mrtFlipHorz,

        /// <summary>
        /// flip vertical
        /// </summary>
        mrtFlipVert
    }
}
