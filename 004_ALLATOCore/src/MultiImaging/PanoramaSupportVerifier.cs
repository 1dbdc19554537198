/*
 * Checks whether the document's current selection can be stitched. A panorama run in progress
 * gives InProgress. Otherwise the first selected variant that is trashed, not raw, or offline
 * decides the result, with the checks made in that order for each variant; an empty selection
 * yields OK.
 */
using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.MultiImaging
{
    public static class PanoramaSupportVerifier
    {
        public static SupportResult VerifyPanoramaSupported([NotNull] IBriviVelDocument argDocument)
        {
            if (PanoramaExecuter.Instance.State != PanoramaState.Idle)
            {
                return SupportResult.InProgress;
            }

            foreach (var variant in argDocument.SelectedVariants())
            {
                if (argDocument.IsImageTrashed(variant.CoreImage))
                {
                    return SupportResult.FromTrash;
                }
                if (!variant.CoreImage.IsRawFile)
                {
                    return SupportResult.NotRaw;
                }
                // The document must also implement ICoreImageAvailabilityChecker, or this cast
                // throws.
                if (((ICoreImageAvailabilityChecker)argDocument).IsImageOffline(variant.CoreImage))
                {
                    return SupportResult.Offline;
                }
            }

            return SupportResult.OK;
        }
    }
}
