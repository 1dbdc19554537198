/*
 * Two tests search an album built by AlbumOfBoatAndHarbour. Each search goes through album.Search,
 * and the result is read back as the sorted display names of the filtered variants. The first test
 * builds one criteria object step by step: a rating filter, then a keyword filter, switching its
 * match type from all to any, and it ends with a separate JPEG filter. The second test checks how
 * an unrated image, at rating -1, meets a rating condition of 0.
 */
using ALLATO.Core;
using ALLATO.Core.Filters;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using ALLATO.ModelEntities.Filters;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Search;

/// <summary>
/// A document collection searched by criteria: filters on rating, keywords and file kind, combined with "all" and
/// "any", over the variants of a session's album.
/// </summary>
public class VariantSearchTests : DocumentHost
{
    [Fact]
    public void AlbumIsSearchedByRatingKeywordAndFileKind()
    {
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = AlbumOfBoatAndHarbour(document);
            var variants = album.GetAllVariants().ToDictionary(v => v.Image.DisplayName);
            // Harbour is rated 4 and boat is rated 2 with the keyword sea, so the rating filter
            // matches only harbour and the keyword filter matches only boat.
            variants["harbour"].Rating = 4;
            variants["boat"].Rating = 2;
            variants["boat"].AddKeyword("sea");

            string[] Found(ISearchCriteria argCriteria)
            {
                album.Search(argCriteria);
                return album.GetAllFilteredVariants().Select(v => v.Image.DisplayName).OrderBy(n => n).ToArray();
            }

            var criteria = new SearchCriteria(false) { MatchType = FiltersMatchType.MatchAll };
            BaseFilter rating = FilterFactory.CreateEnabledFilter(FilterCategoryType.Rating);
            rating.Attribute = FilterAttributeType.GreaterThanOrEqual;
            rating.Condition = 4;
            criteria.AddFilter(rating);
            Assert.Equal(new[] { "harbour" }, Found(criteria));

            BaseFilter keyword = FilterFactory.CreateEnabledFilter(FilterCategoryType.Keywords);
            keyword.Attribute = FilterAttributeType.Contains;
            keyword.Condition = "sea";
            criteria.AddFilter(keyword);
            // Under MatchAll no image is both rated at least 4 and keyworded sea, so nothing is
            // found; under MatchAny each image passes one filter, so both are found.
            Assert.Empty(Found(criteria));
            criteria.MatchType = FiltersMatchType.MatchAny;
            Assert.Equal(new[] { "boat", "harbour" }, Found(criteria));

            // As the global "no JPEG" filter: a JPEG filter looking for false.
            var noJpeg = new SearchCriteria(false);
            BaseFilter jpeg = FilterFactory.CreateEnabledFilter(FilterCategoryType.JPEG);
            jpeg.Condition = false;
            noJpeg.AddFilter(jpeg);
            Assert.Empty(Found(noJpeg));
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void AnUnratedImageIsFoundByEqualToZeroAndNotByNotEqualToZero()
    {
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = AlbumOfBoatAndHarbour(document);
            var variants = album.GetAllVariants().ToDictionary(v => v.Image.DisplayName);
            // Rating -1 leaves boat unrated; EqualTo 0 is expected to find boat and NotEqualTo 0
            // to find only harbour, which is rated 2.
            variants["boat"].Rating = -1;
            variants["harbour"].Rating = 2;

            // Each call builds fresh criteria, so the two searches share no filter.
            string[] Found(FilterAttributeType argAttribute)
            {
                var criteria = new SearchCriteria(false);
                BaseFilter rating = FilterFactory.CreateEnabledFilter(FilterCategoryType.Rating);
                rating.Attribute = argAttribute;
                rating.Condition = 0;
                criteria.AddFilter(rating);
                album.Search(criteria);
                return album.GetAllFilteredVariants().Select(v => v.Image.DisplayName).OrderBy(n => n).ToArray();
            }

            Assert.Equal(new[] { "boat" }, Found(FilterAttributeType.EqualTo));
            Assert.Equal(new[] { "harbour" }, Found(FilterAttributeType.NotEqualTo));
        }
        finally
        {
            document.Dispose();
        }
    }

    /// <summary>An album holding two images, "boat" and "harbour", each in a favourite folder of its own.</summary>
    private IAlbumCollection AlbumOfBoatAndHarbour(IBriviVelDocument argDocument)
    {
        // The album holds the variants of both images, and callers look them up by display name.
        var album = argDocument.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Album"));
        argDocument.AddCollection(album);
        foreach (var name in new[] { "boat", "harbour" })
            album.AddVariants(AddFavouriteWithOneImage(argDocument, name).GetAllVariants());
        return album;
    }
}
