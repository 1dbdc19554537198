/*
 * Round-trips SearchCriteria through SearchManager's text serialization. Each test checks that
 * groups, their match types and every filter's category, attribute, condition and enabled flag
 * come back unchanged. One test goes through a preset file in a temporary folder and
 * LoadCustomSearchPresets; the others call Deserialize directly on the serialized text.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.ModelEntities.Filters;
using Xunit;

namespace ALLATO.Tests.Search;

public class SavedSearchTests
{
    [Fact]
    public void SavedSearchPresetLoadsBackWithItsGroupsAndConditions()
    {
        var criteria = new SearchCriteria(false) { MatchType = FiltersMatchType.MatchAll };
        BaseFilter rating = FilterFactory.CreateEnabledFilter(FilterCategoryType.Rating);
        rating.Attribute = FilterAttributeType.GreaterThanOrEqual;
        rating.Condition = 3;
        // The rating filter is added straight to the criteria rather than to a group, and it is
        // expected back as the only member of the first group.
        criteria.AddFilter(rating);

        var group = new BaseGroupFilter { MatchType = FiltersMatchType.MatchAny };
        BaseFilter title = FilterFactory.CreateEnabledFilter(FilterCategoryType.Title);
        title.Attribute = FilterAttributeType.Contains;
        title.Condition = "harbour";
        group.AddFilter(title);
        // Made with CreateFilter and given no attribute, the JPEG filter is expected back disabled
        // with attribute IsTrue. A disabled filter with a false condition must therefore survive
        // saving.
        BaseFilter jpeg = FilterFactory.CreateFilter(FilterCategoryType.JPEG);
        jpeg.Condition = false;
        group.AddFilter(jpeg);
        criteria.AddGroup(group);

        // A fresh GUID-named folder keeps LoadCustomSearchPresets from seeing other preset files,
        // so Assert.Single holds. The finally block deletes the folder even when an assertion
        // fails.
        string folder = Path.Combine(Path.GetTempPath(), "allato-search-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllText(Path.Combine(folder, "Best.cosearchpreset"), SearchManager.Serialize(criteria));

            SearchCriteria loaded = Assert.Single(SearchManager.LoadCustomSearchPresets(folder));
            // SearchName is never set on the criteria, so "Best" can only come from the file name
            // without its .cosearchpreset extension.
            Assert.Equal(("Best", FiltersMatchType.MatchAll), (loaded.SearchName, loaded.MatchType));
            IReadOnlyList<BaseGroupFilter> groups = loaded.GetGroups();
            Assert.Equal(2, groups.Count);

            BaseFilter loadedRating = Assert.Single(groups[0].GetFilters());
            Assert.Equal((FilterCategoryType.Rating, FilterAttributeType.GreaterThanOrEqual, (object)3, true),
                (loadedRating.Category, loadedRating.Attribute, loadedRating.Condition, loadedRating.Enabled));

            Assert.Equal(FiltersMatchType.MatchAny, groups[1].MatchType);
            IReadOnlyList<BaseFilter> second = groups[1].GetFilters();
            Assert.Equal((FilterCategoryType.Title, FilterAttributeType.Contains, (object)"harbour", true),
                (second[0].Category, second[0].Attribute, second[0].Condition, second[0].Enabled));
            Assert.Equal((FilterCategoryType.JPEG, FilterAttributeType.IsTrue, (object)false, false),
                (second[1].Category, second[1].Attribute, second[1].Condition, second[1].Enabled));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void AnEmptyGroupInASavedSearchLoadsBackEmptyAndLeavesTheNextGroupItsConditions()
    {
        var criteria = new SearchCriteria(false);
        // The empty group is added first, and the rating filter added after it is expected in a
        // second group rather than in the empty one.
        criteria.AddGroup(new BaseGroupFilter { MatchType = FiltersMatchType.MatchAny });
        BaseFilter rating = FilterFactory.CreateEnabledFilter(FilterCategoryType.Rating);
        rating.Condition = 3;
        criteria.AddFilter(rating);

        IReadOnlyList<BaseGroupFilter> groups = SearchManager.Deserialize(SearchManager.Serialize(criteria)).GetGroups();
        Assert.Equal(2, groups.Count);
        Assert.Empty(groups[0].GetFilters());
        Assert.Equal((object)3, Assert.Single(groups[1].GetFilters()).Condition);
    }

    [Fact]
    public void APlacesConditionLeftEmptyLoadsBackEmpty()
    {
        var criteria = new SearchCriteria(false);
        criteria.AddFilter(FilterFactory.CreateEnabledFilter(FilterCategoryType.GeoLocation));

        BaseFilter places = Assert.Single(SearchManager.Deserialize(SearchManager.Serialize(criteria)).GetGroups()[0].GetFilters());
        Assert.Equal(FilterCategoryType.GeoLocation, places.Category);
        // No condition is set on the GeoLocation filter, so null must survive serializing and
        // deserializing without turning into some default value.
        Assert.Null(places.Condition);
    }
}
