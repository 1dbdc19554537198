/*
 * Tests search statistics: three tests on documents from the shared host and one on a category
 * metadata object alone. GetStatsForCategoryAsync returns before the counts are filled in, so the
 * tests poll with SpinWait.SpinUntil up to a time limit. Every read of a field list goes through
 * Read. The catalog test persists and disposes the catalog, then clears the SQLite pools, so that
 * the reopened document takes its counts from the saved file.
 */
using ALLATO.Core;
using ALLATO.Core.Filters;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using ALLATO.ModelEntities.Filters;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Search;

/// <summary>
/// Search statistics: the document's stats engine counts a collection's variants per value of a category, in memory
/// for a session album and from the database for a reopened catalog.
/// </summary>
public class SearchStatsTests : DocumentHost
{
    [Fact]
    public void AlbumStatsCountTheFileTypes()
    {
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Album"));
            document.AddCollection(album);
            // Three images, two .jpg and one .png, each added to the album from a favourite folder
            // of its own.
            foreach (var (name, extension) in new[] { ("a", ".jpg"), ("b", ".png"), ("c", ".jpg") })
                album.AddVariants(AddFavouriteWithOneImage(document, name, extension).GetAllVariants());

            var provider = (ISearchProvider)album;
            // The request starts the count and returns; metadata is fetched once and then polled,
            // so its field list has to show the counts as they arrive.
            provider.GetStatsForCategoryAsync(FilterCategoryType.Filetype);
            var metadata = provider.SearchStats.GetCategoryMetadata(FilterCategoryType.Filetype);
            // The file type is the image format read from the file (IB_S_EXP_FORMAT).
            long Count(string argType) => Read(() => metadata.FlatListFields.Where(f => string.Equals(Convert.ToString(f.Value), argType, StringComparison.OrdinalIgnoreCase)).Sum(f => f.Count));
            // Waiting for a total of 3 first means the two exact checks below see finished counts
            // and not a partial tally.
            Assert.True(SpinWait.SpinUntil(() => Count("jpeg") + Count("png") == 3, TimeSpan.FromSeconds(20)));
            Assert.Equal(2, Count("jpeg"));
            Assert.Equal(1, Count("png"));
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void ARecountGivesTheSameRatingCountsAndAChangedRatingMovesBetweenThem()
    {
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Album"));
            document.AddCollection(album);
            var folders = new[] { "a", "b", "c" }.Select(n => AddFavouriteWithOneImage(document, n)).ToList();
            foreach (var folder in folders)
                album.AddVariants(folder.GetAllVariants());

            // Renders the non-zero rating counts as value=count pairs sorted as strings, for
            // example three unrated variants give 0=3.
            string Counts(ICollection argCollection) => Read(() => string.Join(", ", ((ISearchProvider)argCollection).SearchStats.GetCategoryMetadata(FilterCategoryType.RATING)
                .FlatListFields.Where(f => f.Count > 0).Select(f => f.Value + "=" + f.Count).OrderBy(c => c)));
            ((ISearchProvider)album).GetStatsForCategoryAsync(FilterCategoryType.RATING);
            Assert.True(SpinWait.SpinUntil(() => Counts(album) == "0=3", TimeSpan.FromSeconds(20)), Counts(album));

            // A changed rating moves from its old count to its new one.
            folders[0].GetAllVariants().Single().Rating = 5;
            // No new request is made here: 0=3 turns into 0=2, 5=1 by itself.
            Assert.True(SpinWait.SpinUntil(() => Counts(album) == "0=2, 5=1", TimeSpan.FromSeconds(20)), Counts(album));

            // A recount gives the same counts (it is done once another collection's count, asked for after it, is).
            ((ISearchProvider)album).GetStatsForCategoryAsync(FilterCategoryType.RATING);
            ((ISearchProvider)folders[2]).GetStatsForCategoryAsync(FilterCategoryType.RATING);
            // Once folders[2] shows 0=1, the album's earlier recount is complete, so the album's
            // string is read once without polling.
            Assert.True(SpinWait.SpinUntil(() => Counts(folders[2]) == "0=1", TimeSpan.FromSeconds(20)), Counts(folders[2]));
            Assert.Equal("0=2, 5=1", Counts(album));
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void AReopenedCatalogCountsItsFileTypesInTheDatabase()
    {
        string path = Path.Combine(m_folder, "Stats.cocatalogdb");
        var catalog = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        // Two JPEGs and one PNG are written to disk, and each becomes an image with a variant that
        // is injected and saved into the database.
        foreach (var (name, format) in new[] { ("a.jpg", System.Drawing.Imaging.ImageFormat.Jpeg), ("b.png", System.Drawing.Imaging.ImageFormat.Png), ("c.jpg", System.Drawing.Imaging.ImageFormat.Jpeg) })
        {
            string file = Path.Combine(m_folder, name);
            using (var bitmap = new System.Drawing.Bitmap(30, 20))
                bitmap.Save(file, format);
            var image = catalog.CreateIImage(file, false);
            catalog.CreateVariantForImageIfNoVariantsInserted(image);
            Assert.True(catalog.InjectImage(image));
            catalog.SaveDirtyImages(new[] { image });
        }
        // A smart album of the PNGs: its statistics come from the variants its criteria select in the database.
        var pngs = new SearchCriteria(false);
        // The smart album keeps only file type equal to PNG; it is persisted with the catalog, so
        // it is there again after reopening.
        BaseFilter fileType = FilterFactory.CreateEnabledFilter(FilterCategoryType.Filetype);
        fileType.Attribute = FilterAttributeType.Equals;
        fileType.Condition = "PNG";
        pngs.AddFilter(fileType);
        var smart = catalog.CreateCollection<ISmartCollection>(CollectionCreationArgumentsFactory.GetParamsForISmartCollection("PNG", pngs));
        catalog.AddCollection(smart);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        // Clearing the SQLite pools closes pooled connections to the file before it is opened
        // again.
        System.Data.SQLite.SQLiteConnection.ClearAllPools();

        // The reopened catalog is given file type as a prioritized category, and the test reads
        // that category's counts without ever requesting them.
        var reopened = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog, argPrioritizedCategories: new[] { FilterCategoryType.Filetype });
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
            // Collections finish loading after LoadDocument returns, so the smart album is looked
            // up only once CollectionsLoaded is true.
            Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
            var metadata = ((ISearchProvider)reopened.AllImagesCollection).SearchStats.GetCategoryMetadata(FilterCategoryType.Filetype);
            // The database names the file type by its extension (GETIMAGEEXTENSION).
            long Count(string argType) => Read(() => metadata.FlatListFields.Where(f => string.Equals(Convert.ToString(f.Value), argType, StringComparison.OrdinalIgnoreCase)).Sum(f => f.Count));
            // The prefetch flag is required as well as the total of 3, so the counts checked are
            // those read from the database.
            Assert.True(SpinWait.SpinUntil(() => metadata.WasPrefetchedFromPersistence && Count(".jpg") + Count(".png") == 3, TimeSpan.FromSeconds(20)));
            Assert.Equal(2, Count(".jpg"));
            Assert.Equal(1, Count(".png"));

            var smartMetadata = ((ISearchProvider)reopened.Collections.Single(c => c.Name == "PNG")).SearchStats.GetCategoryMetadata(FilterCategoryType.Filetype);
            Assert.True(SpinWait.SpinUntil(() => smartMetadata.WasPrefetchedFromPersistence, TimeSpan.FromSeconds(20)));
            // Only the PNG passes the smart album's filter, so the list has one field; the value
            // is lowercased so the check ignores the case the database returns.
            Assert.Equal(new[] { ".png=1" }, Read(() => smartMetadata.FlatListFields.Select(f => Convert.ToString(f.Value).ToLowerInvariant() + "=" + f.Count).ToList()));
        }
        finally
        {
            reopened.Dispose();
        }
    }

    [Fact]
    public void AKeywordCountedAndUncountedBesideItsChildKeepsItsCount()
    {
        var metadata = new BaseFilterCategoryMetadata(FilterCategoryType.KEYWORD);
        // Counting the path sea|boat also creates a field for its parent, sea, which is why sea
        // can be found after only the child path was counted.
        Assert.True(metadata.IncrementFieldCount("sea|boat"));
        BaseFilterFieldMetadata sea = metadata.FlatListFields.Single(f => Convert.ToString(f.Value) == "sea");
        long before = sea.Count;

        // Counting sea itself and then uncounting it brings its count back to the value the child
        // path left.
        Assert.True(metadata.IncrementFieldCount("sea"));
        Assert.Equal(before + 1, sea.Count);
        Assert.True(metadata.DecrementFieldCount("sea"));
        Assert.Equal(before, sea.Count);
    }

    /// <summary>Reads the counts, again when the stats engine's thread changed them meanwhile.</summary>
    private static T Read<T>(Func<T> argRead)
    {
        // Retries with no limit until a read completes without InvalidOperationException; any
        // other exception passes out to the test.
        while (true)
        {
            try { return argRead(); }
            catch (InvalidOperationException) { }
        }
    }
}
