/*
 * Caches image and variant counts per folder location id, loaded from a SQLite reader and then
 * looked up by id. SetData must run before TryGetCounts can find anything, and each call to it
 * replaces the whole cache.
 */
#region Using Directives

using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;

#endregion

namespace ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper
{
    internal class FolderCollectionCountCache
    {
        public void SetData(SQLiteDataReader reader)
        {
            _countLookup.Clear();
            var gg = Stopwatch.StartNew();
            while (reader.Read())
            {
                // The second argument is the fallback handed to GetInt: -1 for the location and 0
                // for both counts.
                long id = PersistencyLayerCommandsBase.GetInt(reader["location"], -1);

                // image count
                int icount = (int)PersistencyLayerCommandsBase.GetInt(reader["imageCount"], 0);

                // variant count
                int vcount = (int)PersistencyLayerCommandsBase.GetInt(reader["variantCount"], 0);
                
                // A repeated location overwrites the earlier row, so the last row read wins.
                _countLookup[id] = new Counts(icount, vcount);
            }
            var sinceEpoch = gg.ElapsedMilliseconds;
        }


        struct Counts
        {
            public Counts(int imageCount, int variantCount) : this()
            {
                ImageCount = imageCount;
                VariantCount = variantCount;
            }

            public int ImageCount { get; private set; }
            public int VariantCount { get; private set; }
        }

        private Dictionary<long, Counts> _countLookup = new Dictionary<long, Counts>();
        
        /// <summary>
        /// On a miss all three outputs are 0 and the method returns false.
        /// </summary>
        public bool TryGetCounts(long folderLocationId, out long imageCount, out long variantCount, out long stackCount)
        {
            imageCount = 0;
            stackCount = 0;
            variantCount = 0;

            Counts counts;
            var result = _countLookup.TryGetValue(folderLocationId, out counts);
            if (result)
            {
                imageCount = counts.ImageCount;
                variantCount = counts.VariantCount;
                // The stack count is reported as equal to the image count.
                stackCount = counts.ImageCount;
            }
            return result;
        }
    }
}
