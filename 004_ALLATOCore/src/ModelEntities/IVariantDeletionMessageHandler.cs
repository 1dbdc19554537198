using System.Collections.Generic;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Represents an object capable of handling confirmation of deletion of variants requests.
    /// </summary>
    public interface IVariantDeletionMessageHandler: IImageDeletionMessageHandler
    {

        /// <summary>
        /// Requests confirmation to the user of the deletion of the given variants. Operations is synchronous.
        /// </summary>
        /// <param name="argVariants">variants to be deleted</param>
        /// <param name="argHandlerToken">Deletion process token used to identify the operation org.</param>
        /// <returns>True for confirmation, false for any other case.</returns>
        bool ConfirmVariantsDeletion(IEnumerable<IVariant> argVariants, IDeletionProcessToken argHandlerToken);

        /// <summary>
        /// Notifies there has been an error while removing given variants
        /// </summary>
        /// <param name="argVariants">Problematic variants</param>
        /// <param name="argHandlerToken">Deletion process token used to identify the operation org.</param>
        void VariantsRemoveFailed(IEnumerable<IVariant> argVariants, IDeletionProcessToken argHandlerToken);
    }
}
