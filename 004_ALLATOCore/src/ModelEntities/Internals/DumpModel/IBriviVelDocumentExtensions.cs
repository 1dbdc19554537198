namespace ALLATO.Core.ModelEntities.Internals.DumpModel
{
    using System.Collections.Generic;


    public static class IBriviVelDocumentExtensions
    {
        /// <summary>
        /// Simple extension method that yields results from all available collections in a document (or catalog)
        /// </summary>
        public static IEnumerable<ICollection> GetReallyAllCollections(this IBriviVelDocument argDocument)
        {
            // A catalog yields its referenced-folder collections, then the inside-catalog folder
            // collection, before the document's own collections. Results are produced lazily as
            // the caller iterates.
            ICatalogDocument cat = argDocument as ICatalogDocument;
            if (cat != null)
            {
                foreach (ICatalogReferenceFolderCollection collection in cat.CatalogReferencedFolderCollections)
                {
                    yield return collection;
                }

                yield return cat.InsideCatalogFolderCollection;
            }

            // Trash included and user collections flattened, so every collection is yielded.
            foreach (ICollection collection in argDocument.GetAllCollections(true, true))
            {
                yield return collection;
            }
        }
    }
}
