/*
 * Checks how keyword text becomes pipe-separated paths and a flattened hierarchy, and how keyword
 * operations add a path's ancestors to a document's list.
 */
using ALLATO.Core.Keyword;
using Xunit;

namespace ALLATO.Tests.Editing;

public class KeywordPathTests
{
    [Fact]
    public void KeywordTextIsNormalisedToPathsAndBuiltIntoOneHierarchy()
    {
        // "a|b", "a > b" and "b < a" name the same path; mixed or empty levels drop the entry.
        string[] paths = KeywordHelpers.NormalizeKeywordString("animal | bird | penguin, dog>cat; penguin<bird<animal, a>b<c, x||y");
        // Of the five entries, a>b<c and x||y are dropped; the repeated penguin path is kept
        // twice, in input order.
        Assert.Equal(new[] { "animal|bird|penguin", "dog|cat", "animal|bird|penguin" }, paths);

        // Paths that share a root share its keyword.
        var keywords = KeywordHelpers.GetKeywordFlattenedHierarchy("animal|bird|penguin,animal|mammal,dog>cat").ToList();
        // The two animal paths give one animal root, so the roots are just animal and dog.
        Assert.Equal(new[] { "animal", "dog" }, keywords.Where(k => !k.HasParent).Select(k => k.Value));
        Assert.Equal(new[] { "animal|bird|penguin", "animal|mammal", "dog|cat" }, keywords.Where(k => !k.HasChildren).Select(k => k.Path).OrderBy(p => p, StringComparer.Ordinal));
    }

    [Fact]
    public void KeywordsAddedWithAncestorsKeepEveryPathOfARepeatedName()
    {
        var documentKeywords = new List<IKeyword>();
        // The getter reads the captured variable, so it sees each list the setter puts in its
        // place.
        var operations = new KeywordOperations(() => documentKeywords, k => documentKeywords = k.ToList(), documentKeywords.Clear,
            k => KeywordHelpers.GetKeywordFlattenedHierarchy(k.Path));

        operations.AddKeywordsWithAncestors(KeywordHelpers.GetKeywordFlattenedHierarchy("places|paris,people|paris").Where(k => !k.HasChildren));
        Assert.Equal(new[] { "people", "people|paris", "places", "places|paris" }, documentKeywords.Select(k => k.Path).OrderBy(p => p, StringComparer.Ordinal));
    }
}
