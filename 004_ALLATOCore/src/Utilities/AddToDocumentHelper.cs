/*
 * Registers an image with a document and passes its variants on to the relevant collections.
 * Catalog documents get the image injected, and when their primary selected collection is smart,
 * that collection also receives the variants. When the caller's selected collection is an album,
 * it is looked up by reference in the document's collection tree and receives the variants as
 * well.
 */
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.FileSystem;

namespace ALLATO.Core.Utilities
{
    using ALLATO.ImageCoreWrapper;

    public static class AddToDocumentHelper
    {


        public static void AddImageToDocument(IBriviVelDocument argDocument, ICollection argSelectedCollection, IImage argImage)
        {
            if (argDocument is ICatalogDocument document)
            {
                document.InjectImage(argImage);
                if (document.PrimarySelectedCollection is ISmartCollection smartCollection)
                    smartCollection.AddVariants(argImage.Variants);
            }

            // If the album is not found anywhere in the tree, the null-conditional call skips the
            // add and nothing is thrown.
            if (argSelectedCollection is IAlbumCollection collection)
                SelectedAlbumInCollection(argDocument.Collections, collection)?.AddVariants(argImage.Variants);
        }

        private static ICollection SelectedAlbumInCollection(IEnumerable<ICollection> argCollections, ICollection argValue)
        {
            foreach (ICollection col in argCollections)
            {
                // The match is by reference. Because of the else-if, an album that does not match
                // still has its children searched, and the first hit at any depth wins.
                if (col is IAlbumCollection albumCollection && col == argValue)
                {
                    return albumCollection;
                }
                else if (col.Collections.Count > 0)
                {
                    var subCol = SelectedAlbumInCollection(col.Collections, argValue);
                    if (subCol != null)
                        return subCol;
                }
            }

            return null;
        }
    }
}
