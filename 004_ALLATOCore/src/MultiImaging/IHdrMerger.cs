using ALLATO.Core.ModelEntities;
using ALLATO.ImageCoreWrapper.MultiImaging;
using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Generic;
using static ALLATO.Core.ModelEntities.ModelEntitiesErrors;

namespace ALLATO.Core.MultiImaging
{
    /// <summary>
    /// Merges several exposures into one HDR image, one merge at a time.
    /// </summary>
    public interface IHdrMerger
    {
        /// <summary>
        /// Gets a value indicating whether this instance is processing.
        /// </summary>
        bool IsProcessing
        {
            get;
        }

        /// <summary>
        /// Cancels the merge.
        /// </summary>
        void CancelMerge();


        /// <summary>
        /// Gets the total merge step count.
        /// </summary>
        /// <param name="argInputVariantsCount">Count of the input variants.</param>
        /// <returns></returns>
        int GetTotalMergeStepCount(int argInputVariantsCount);

        /// <summary>
        /// Merges to hdr.
        /// </summary>
        /// <param name="argPrimaryVariant">The input variant.</param>
        /// <param name="argSelectedVariants">The additional input variants.</param>
        /// <param name="argDocument">The document.</param>
        /// <param name="argMergeSettings">The merge settings.</param>
        /// <param name="argIncrementProgress">The progress update action.</param>
        /// <param name="argShowCompletedNotification">The show completed notification.</param>
        void MergeHdr([NotNull] IVariant argPrimaryVariant,
            [NotNull] IReadOnlyCollection<IVariant> argSelectedVariants,
            [NotNull] IBriviVelDocument argDocument,
            [NotNull] HdrMergeSettings argMergeSettings,
            [NotNull] Action argIncrementProgress,
            [NotNull] Action<IBriviVelDocument, ICollection, IImage> argShowCompletedNotification);
    }
}
