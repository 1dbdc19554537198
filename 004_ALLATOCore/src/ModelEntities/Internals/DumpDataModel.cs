/*
 * Writes a plain-text outline of a catalog document's collections, stacks, images and variants to
 * DataModel.txt on the user's desktop. Dump builds everything in one StringBuilder and writes the
 * file once at the end, overwriting any earlier dump. Each collection is framed by dashed lines
 * and then recursed into its sub-collections, with stacks, images and variants indented two spaces
 * per nesting level. A document that is not a catalog produces a file holding a single notice
 * line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ALLATO.Core.ModelEntities.Internals
{
    public static class DumpDataModel
    {
        /// <summary>
        /// Resolved once, when the class is first used, from the current user's desktop folder.
        /// </summary>
        private static readonly string s_dumpFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "DataModel.txt");

        public static void Dump(IBriviVelDocument argDoc)
        {
            var stringBuilder = new StringBuilder();
            if (argDoc is ICatalogDocument doc)
            {
                // The built-in collections come first, each at level 0, followed by the document's
                // other top-level collections.
                CollectionRecursive(stringBuilder, 0, doc.AllImagesCollection);
                CollectionRecursive(stringBuilder, 0, doc.InsideCatalogFolderCollection);
                CollectionRecursive(stringBuilder, 0, doc.RecentCapturesCollection);
                CollectionRecursive(stringBuilder, 0, doc.RecentImportsCollection);
                CollectionRecursive(stringBuilder, 0, doc.TrashCollection);

                foreach (var collection in doc.Collections)
                {
                    CollectionRecursive(stringBuilder, 0, collection);
                }
            }
            else
            {
                stringBuilder.AppendLine("Only catalogs supported at the moment");
            }

            File.WriteAllText(s_dumpFile, stringBuilder.ToString());
        }

        /// <summary>
        /// info is a composite format string, so literal braces in it must be doubled; the indent
        /// is level * 2 spaces, e.g. level 3 gives six.
        /// </summary>
        private static void Append(StringBuilder sb, int level, string info, params object[] param)
        {
            sb.Append(' ', level * 2);
            sb.AppendFormat(info, param);
            sb.AppendLine();
        }

        private static void AppendDashedLine(StringBuilder sb, int width)
        {
            sb.Append('-', width);
            sb.AppendLine();
        }

        private static void CollectionRecursive(StringBuilder sb, int level, ICollection collection)
        {
            var collectionInfo = $"Collection: {collection.Name} (stacks: {collection.Stacks.Count})";
            // The dashed lines match the length of the info text but are not indented, so at
            // deeper levels they start at column zero.
            AppendDashedLine(sb, collectionInfo.Length);
            Append(sb, level, "{0}", collectionInfo);
            AppendDashedLine(sb, collectionInfo.Length);

            DumpStacks(sb, level + 1, collection);

            foreach (var subCollection in collection.Collections)
            {
                CollectionRecursive(sb, level + 1, subCollection);
            }
        }

        private static void DumpStacks(StringBuilder sb, int level, ICollection collection)
        {
            if (collection.Stacks.Count == 0)
            {
                Append(sb, level, $"<No stacks in collection>");
                sb.AppendLine();
                return;
            }

            // Each stack line is followed by its images and then a blank line that separates it
            // from the next stack.
            foreach (Stack stack in collection.Stacks)
            {
                Append(sb, level, "{0} (Expanded: {1})", stack.GetType().Name, stack.Expanded);
                DumpImages(sb, level + 1, stack);
                sb.AppendLine();
            }
        }

        private static void DumpImages(StringBuilder sb, int level, Stack stack)
        {
            if (stack.Images.Count == 0)
            {
                Append(sb, level, $"<No images in stack>");
                return;
            }
            
            foreach (var image in stack.Images)
            {
                // Images are one level deeper than their stack, and their variants one level
                // deeper still.
                Append(sb, level, "'{0}' <Image> (DatabaseId: {1}, IsDeleted: {2})", image.DisplayNameWithExtension, image.DataBaseId, image.IsDeleted);
                DumpVariants(sb, level + 1, image);
            }
        }

        private static void DumpVariants(StringBuilder sb, int level, BriviVelImage image)
        {
            if (image.Variants.Count == 0)
            {
                Append(sb, level, $"<No variants in image>");
                return;
            }

            foreach (var variant in image.Variants)
            {
                Append(sb, level, "Variant (Idx: {0}, DatabaseId: {1})", variant.VariantIndex, variant.DatabaseId);
            }
        }
    }
}
