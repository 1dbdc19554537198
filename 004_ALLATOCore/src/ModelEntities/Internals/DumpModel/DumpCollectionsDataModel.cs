/*
 * Writes a text dump of the document's collection tree to the application log: for each
 * collection, its name, stack count and variant IDs, then each stack with its image and that
 * image's variants, then its child collections. All output goes into one StringBuilder that Dump
 * hands to the log once, after every collection has been visited. Each level of nesting passes a
 * depth one higher than its parent.
 */
namespace ALLATO.Core.ModelEntities.Internals.DumpModel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using ALLATO.Framework;


    /// <summary>
    /// This class allows to dump contained model. It is useful for understanding database information structure.
    /// </summary>
    public static class DumpCollectionsDataModel
    {
        /// <summary>
        /// Strategic dumping method.
        /// </summary>
        public static void Dump(IBriviVelDocument argDoc)
        {
            StringBuilder sb = new StringBuilder();
            
            foreach (ICollection collection in argDoc.GetReallyAllCollections())
            {
                CollectionRecursive(sb, 0, collection);
            }

            Log.LogLineApplication(sb.ToString());
        }


        private static void CollectionRecursive(StringBuilder argSb, int argLevel, ICollection argCollection)
        {
            // The header is framed above and below by a dashed line as long as the header itself.
            string header = $"Collection: {argCollection.Name} (stacks: {((IReadOnlyCollection<IImagesStack>)argCollection.Stacks).Count}) (variant IDs: {GetVariantIds(argCollection as Collections.Collection)})";
            argSb.AppendDashedLine(header.Length);
            argSb.Append(argLevel, header);
            argSb.AppendDashedLine(header.Length);

            // The collection's own stacks are written before recursing into its children, so each
            // child's block follows its parent's stacks.
            DumpStacks(argSb, argLevel + 1, argCollection);
            foreach (ICollection childCollection in argCollection.Collections)
            {
                CollectionRecursive(argSb, argLevel + 1, childCollection);
            }
        }


        private static string GetVariantIds(Collections.Collection argCollection)
        {
            // The seed already holds the label, and each ID is appended after a comma. For IDs 3
            // and 7 this yields "Variant IDs: , 3, 7". With no IDs only the seed is returned.
            return argCollection.VariantIds.Aggregate("Variant IDs: ", (argL, argL1) => $"{argL}, {argL1}");
        }


        private static void DumpStacks(StringBuilder argSb, int argLevel, ICollection argCollection)
        {
            // The placeholder line only marks the empty case; the loop below then has nothing to
            // iterate.
            if (((IReadOnlyCollection<IImagesStack>)argCollection.Stacks).Count == 0)
            {
                argSb.Append(argLevel, "<No stacks in collection>");
                argSb.AppendLine();
            }

            foreach (Stack stack in argCollection.Stacks)
            {
                // Expanded reads false when the stack has no collection properties.
                argSb.Append(argLevel, "{0} (Expanded: {1})", stack.GetType().Name, stack.Expanded);
                DumpImages(argSb, argLevel + 1, stack);
                argSb.AppendLine();
            }
        }


        private static void DumpImages(StringBuilder argSb, int argLevel, Stack argStack)
        {
            // Null here covers a stack whose image was removed, a trashed image that the stack
            // hides, and an image that is not a BriviVelImage. In each of these cases, variants
            // are skipped.
            BriviVelImage img = argStack.Image as BriviVelImage;
            if (img == null)
            {
                argSb.Append(argLevel, "<No images in stack>");
                return;
            }

            argSb.Append(argLevel, "'{0}' <Image> (DatabaseId: {1}, IsDeleted: {2})", img.DisplayNameWithExtension, img.DataBaseId, img.IsDeleted);

            DumpVariants(argSb, argLevel + 1, img);

        }

        private static void DumpVariants(StringBuilder argSb, int argLevel, BriviVelImage argImage)
        {
            // Variants are listed only for BriviVelImage instances.
            if (((IReadOnlyCollection<BriviVelVariant>)argImage.Variants).Count == 0)
            {
                argSb.Append(argLevel, "<No variants in image>");
                return;
            }

            foreach (BriviVelVariant variant in (IReadOnlyCollection<BriviVelVariant>)argImage.Variants)
            {
                // One line per variant, written at one level deeper than its image.
                argSb.Append(argLevel, "Variant (Idx: {0}, DatabaseId: {1})", variant.VariantIndex, variant.DatabaseId);
            }
        }
    }
}
