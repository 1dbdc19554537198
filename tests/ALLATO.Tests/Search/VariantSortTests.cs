using ALLATO.Core;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Search;

/// <summary>
/// A session album's variants sorted as the collection sorts its stacks (ManagedSort's SortBase): by name in
/// natural order, by rating, and the other way round.
/// </summary>
public class VariantSortTests : DocumentHost
{
    [Fact]
    public void AlbumIsSortedByNaturalNameAndRating()
    {
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Album"));
            document.AddCollection(album);
            foreach (var name in new[] { "img10", "img2", "img1" })
                album.AddVariants(AddFavouriteWithOneImage(document, name).GetAllVariants());
            string[] Names() => album.GetAllVariants().Select(v => v.Image.DisplayName).ToArray();

            album.SortedOrder = SortedOrder.filename;
            Assert.Equal(new[] { "img1", "img2", "img10" }, Names());
            album.SortAscending = false;
            Assert.Equal(new[] { "img10", "img2", "img1" }, Names());

            var variants = album.GetAllVariants().ToDictionary(v => v.Image.DisplayName);
            variants["img1"].Rating = 5;
            variants["img2"].Rating = 3;
            variants["img10"].Rating = 3;
            album.SortAscending = true;
            album.SortedOrder = SortedOrder.rating;
            // Equal ratings fall back to the name, ascending.
            Assert.Equal(new[] { "img2", "img10", "img1" }, Names());
        }
        finally
        {
            document.Dispose();
        }
    }
}
