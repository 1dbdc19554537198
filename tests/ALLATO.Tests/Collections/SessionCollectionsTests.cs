/*
 * Exercises a session document's collections: albums, smart albums, favourite folders and session
 * folders. Each test opens Session.cosessiondb in the host folder through OpenSession and loads
 * it. It then builds collections with CreateCollection and a factory's arguments, adds them with
 * AddCollection, and asserts on names, order, contents and selection. The first test also persists
 * the document and reads ZCOLLECTION directly through SQLite. It then reopens the file to check
 * that the stored order and each album's images come back. Every document is disposed in a finally
 * block, so a failed assertion still releases it.
 */
using System.Data.SQLite;
using ALLATO.Core;
using ALLATO.Core.Filters;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using ALLATO.ModelEntities.Filters;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Collections;

/// <summary>
/// A session's albums, smart albums and favourite folders, created, renamed, moved and deleted through the
/// document and its collections, then saved and read back.
/// </summary>
public class SessionCollectionsTests : DocumentHost
{
    /// <summary>
    /// Every call opens the same path, so the second opening in the first test reads what the first
    /// one saved.
    /// </summary>
    private IBriviVelDocument OpenSession() => CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);

    [Fact]
    public void AlbumsSmartAlbumsAndFavouritesAreCreatedRenamedMovedAndDeleted()
    {
        var document = OpenSession();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            // Two favourites give two variants; the reopened albums are later expected to hold
            // exactly Favourite.jpg and Second.jpg.
            var favourites = new[] { "Favourite", "Second" }.Select(name => AddFavouriteWithOneImage(document, name)).ToList();
            var album = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("New album"));
            Assert.True(document.CanAddCollection(album), "can add");
            document.AddCollection(album);
            var other = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Other"));
            document.AddCollection(other);
            var smart = document.CreateCollection<ISmartCollection>(CollectionCreationArgumentsFactory.GetParamsForISmartCollection("Smart", new SearchCriteria(false)));
            document.AddCollection(smart);

            // A name of one space is refused, while Rename to "Album" is expected to succeed.
            Assert.False(album.CanSetName(" "));
            Assert.True(album.Rename("Album"));

            // Moving "Other" in front of "Album".
            document.AddCollection(other, album, true);
            // Besides the order, the count of "Other" being 1 shows that adding an existing
            // collection next to another moves it rather than adding it a second time.
            var names = document.Collections.Select(c => c.Name).ToList();
            Assert.True(names.IndexOf("Other") < names.IndexOf("Album"), string.Join(",", names));
            Assert.Equal(1, names.Count(n => n == "Other"));

            // The smart album is removed before saving, so its absence from the stored rows below
            // shows the deletion was persisted.
            Assert.True(document.CanDeleteCollection(smart), "can delete");
            document.DeleteCollection(smart);
            Assert.DoesNotContain("Smart", document.Collections.Select(c => c.Name));
            // The album is still empty here because variants are only added further down.
            Assert.Equal(0, album.TotalNumberOfImages);
            Assert.Contains(favourites[0], document.Collections);
            // Each album takes both favourites' images.
            var variants = favourites.SelectMany(f => f.GetAllVariants()).ToList();
            // The same variant list goes into both albums, so each should hold both images after
            // reopening.
            album.AddVariants(variants);
            other.AddVariants(variants);

            // Persisted before Dispose so the rows are on disk for the direct SQLite read.
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.PersistDocument(false));
        }
        finally
        {
            document.Dispose();
        }

        // The stored rows: both albums in their order, the favourite, no smart album.
        SQLiteConnection.ClearAllPools();
        // The pools cleared just above mean this read opens its own connection to the saved file.
        using var connection = new SQLiteConnection("Data Source=" + Path.Combine(m_folder, "Session.cosessiondb"));
        connection.Open();
        // Ordering by ZINDEX turns the collection order into row order; 'Smart' is in the filter
        // so a leftover row would make the result differ from Other, Album.
        using var command = new SQLiteCommand("SELECT ZNAME FROM ZCOLLECTION WHERE ZNAME IN ('Album', 'Other', 'Smart') ORDER BY ZINDEX", connection);
        var stored = new List<string>();
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                stored.Add(reader.GetString(0));
            }
        }
        Assert.Equal(new[] { "Other", "Album" }, stored);

        // Reopened, the session has them again, in their order, each with its images.
        var reopened = OpenSession();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
            // Collection loading runs on a task with a 30-second limit, so a hang fails the test
            // instead of blocking it.
            Assert.True(Task.Run(() => reopened.WaitForDocumentToCompleteCollectionLoading()).Wait(TimeSpan.FromSeconds(30)));
            var names = reopened.Collections.Select(c => c.Name).ToList();
            // The >= 0 check is needed because a missing "Other" gives -1, which would otherwise
            // pass as being before "Album".
            Assert.True(names.IndexOf("Other") >= 0 && names.IndexOf("Other") < names.IndexOf("Album"), string.Join(",", names));
            Assert.DoesNotContain("Smart", names);
            foreach (var album in reopened.Collections.OfType<IAlbumCollection>())
            {
                // Contents are read only while the returned handle is held; the using block
                // releases the request after the checks.
                using (album.RequestPopulateContents())
                {
                    // Waits up to 30 seconds for both images; the result is not checked here, so a
                    // timeout shows up as the assertion below failing.
                    SpinWait.SpinUntil(() => album.GetAllImages().Count() == 2, TimeSpan.FromSeconds(30));
                    // Sorted by name so the order in which images load does not matter.
                    Assert.Equal(new[] { "Favourite.jpg", "Second.jpg" }, album.GetAllImages().Select(i => i.FileName).OrderBy(n => n));
                    Assert.Equal(2, album.TotalNumberOfVariants);
                    Assert.Equal(new[] { "Favourite.jpg", "Second.jpg" }, album.GetAllVariants().Select(v => v.Image.FileName).OrderBy(n => n));
                }
            }
        }
        finally
        {
            reopened.Dispose();
        }
    }

    [Fact]
    public void FavouritesShowTheirImagesAndAnAlbumTakesAndLosesTheirVariants()
    {
        var document = OpenSession();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            // One image per folder, the folders filled one after the other: a folder adds its files
            // on several workers at once.
            var favourites = new[] { "a", "b" }.Select(name => AddFavouriteWithOneImage(document, name)).ToList();
            // The order a.jpg then b.jpg holds because the folders are filled one after the other.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, favourites.SelectMany(f => f.GetAllImages()).Select(i => Path.GetFileName(i.AbsoluteFileSystemPath)));
            Assert.All(favourites, f => Assert.Equal(1, f.Stacks.Count));

            // The session's "all images" smart album follows the favourites while its content is requested.
            var allImages = document.Collections.OfType<ISmartCollection>().First();
            using (allImages.RequestPopulateContents())
            {
                // Polls every 50 ms for at most 30 seconds, about 600 tries, until both
                // favourites' images appear.
                var deadline = DateTime.Now.AddSeconds(30);
                while (allImages.TotalNumberOfImages < 2 && DateTime.Now < deadline)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(2, allImages.TotalNumberOfImages);
                Assert.Equal(2, allImages.GetAllVariants().Count);
            }

            var album = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Picks"));
            document.AddCollection(album);
            var variants = favourites.SelectMany(f => f.GetAllVariants()).ToList();
            // Both variants must be accepted before AddVariants, and the album then counts 2.
            Assert.True(album.CanAddVariants(variants));
            album.AddVariants(variants);
            Assert.Equal(2, album.TotalNumberOfVariants);
            Assert.Equal(2, album.GetAllVariants().Count);

            // The selected variant that leaves the album leaves its selection too.
            album.SelectedVariants.SelectOnly(variants[0]);
            Assert.Same(variants[0], album.PrimaryVariant);
            // Removing the selected variant has to clear both the selection and the primary
            // variant, as asserted below.
            album.RemoveVariants(new[] { variants[0] });
            Assert.Equal(1, album.TotalNumberOfVariants);
            Assert.Equal(new[] { variants[1] }, album.GetAllVariants());
            Assert.Empty(album.SelectedVariants);
            Assert.Null(album.PrimaryVariant);
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void ASmartAlbumCountsAVariantOutsideItsCriteriaAsFilteredOut()
    {
        var document = OpenSession();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var variant = AddFavouriteWithOneImage(document, "a").GetAllVariants().Single();
            // The criteria hold one enabled rating filter, rating greater than or equal to 4.
            var rated = new SearchCriteria(false);
            BaseFilter rating = FilterFactory.CreateEnabledFilter(FilterCategoryType.Rating);
            rating.Attribute = FilterAttributeType.GreaterThanOrEqual;
            rating.Condition = 4;
            rated.AddFilter(rating);
            var smart = document.CreateCollection<ISmartCollection>(CollectionCreationArgumentsFactory.GetParamsForISmartCollection("Rated", rated));
            document.AddCollection(smart);
            using (smart.RequestPopulateContents())
            {
                // The favourite's variant does not meet the rating filter, so the smart album
                // shows no images and reports the variant as filtered out.
                Assert.Equal(0, smart.TotalNumberOfImages);
                Assert.True(smart.IsVariantFilteredOut(variant));
            }
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void ASessionFolderHoldsTheFolderBelowIt()
    {
        var document = OpenSession();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            string shootPath = Path.Combine(m_folder, "Shoot");
            // Day1 exists on disk under Shoot before either folder collection is created.
            Directory.CreateDirectory(Path.Combine(shootPath, "Day1"));
            var shoot = document.CreateCollection<ISessionFolderCollection>(CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(shootPath));
            document.AddCollection(shoot);
            var day = document.CreateCollection<ISessionFolderCollection>(CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(Path.Combine(shootPath, "Day1")));
            Assert.True(shoot.CanAddCollection(day));
            // Added to shoot rather than to the document, so day gets shoot as its parent and
            // stays out of the document's top-level collections.
            shoot.AddCollection(day);
            Assert.Same(shoot, day.ParentCollection);
            Assert.Equal(new ICollection[] { day }, shoot.Collections);
            Assert.DoesNotContain(day, document.Collections);
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void TwoAlbumsSelectedTogetherAreBothSelected()
    {
        var document = OpenSession();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var albums = new[] { "First", "Second" }.Select(name =>
            {
                var album = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection(name));
                document.AddCollection(album);
                return album;
            }).ToList();

            // albums[0] is given as the primary selection and albums[1] as an extra one; the
            // asserts check both end up selected.
            document.SelectOnly(CollectionSelectionFactory.CreateCollectionSelection(albums[0]), true, CollectionSelectionFactory.CreateCollectionSelection(albums[1]));
            Assert.Same(albums[0], document.PrimarySelectedCollection);
            Assert.Contains(albums[1], document.SelectedCollections.Select(s => s.Collection));
        }
        finally
        {
            document.Dispose();
        }
    }
}
