/*
 * Inputs for an operation on a set of images: the requesting document, the images, a per-image
 * callback, and switches for trash labelling, confirmations and progress display.
 */
using ALLATO.Core.ModelEntities;
using System.Collections.Generic;

namespace ALLATO.Core.Interfaces {
   public interface IImagesOperationExecuteArguments {
      IBriviVelDocument RequestingDocument { get; }
      IEnumerable<IImage> Images { get; }
      PostImageOperationCallback PerImagePostOperationCallback { get; }
      bool LabelMovingAsTrashing { get; }
      bool SilenceConfirmations { get; }
      bool SilenceProgressInformation { get; }
   }
}
