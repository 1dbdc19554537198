/*
 * Null-tolerant shortcuts for reading a document's selected variants, its primary variant and that
 * variant's image.
 */
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.ModelEntities
{
    public static class DocumentHelperFunctions
    {
        /// <summary>
        /// Takes the selection from PrimarySelectedCollection as an array snapshot. Any null along
        /// the chain gives an empty sequence.
        /// </summary>
        public static IEnumerable<IVariant> SelectedVariants(this IBriviVelDocument argDocument)
        {
            var variants =  argDocument?.PrimarySelectedCollection?.SelectedVariants?.ToArray();

            var result = variants ?? Enumerable.Empty<IVariant>();

            return result;
        }

        public static IVariant PrimaryVariantOrNull(this IBriviVelDocument argDocument)
        {
            if (argDocument == null)
            {
                return null;
            }

            return argDocument.PrimarySelectedCollectionSelection?.PrimaryVariant;
        }

        public static IImage PrimaryVariantImageOrNull(this IBriviVelDocument argDocument)
        {
            // Also works on a null document, because the extension call passes null on to
            // PrimaryVariantOrNull.
            return argDocument.PrimaryVariantOrNull()?.Image;
        }
    }
}
