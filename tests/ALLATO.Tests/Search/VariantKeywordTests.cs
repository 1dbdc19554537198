/*
 * Takes one session variant's keywords through the four hierarchy operations and checks the sorted
 * list after each step. Paths use | between levels, and each expected list follows from the one
 * before it. The final check compares Keywords with the paths from GetVariantKeywords, so both
 * views of the keywords agree.
 */
using ALLATO.Core;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Search;

/// <summary>
/// Keyword paths on a document variant: added with their ancestors, renamed, moved and removed with their descendants.
/// </summary>
public class VariantKeywordTests : DocumentHost
{
    [Fact]
    public void KeywordPathsAreAddedRenamedMovedAndRemovedWithTheirHierarchy()
    {
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            IVariant variant = AddFavouriteWithOneImage(document, "a").GetAllVariants().Single();

            // One call adds the leaf and every prefix of it: three entries in all.
            variant.AddKeywordAndAncestors("places|Europe|Paris");
            Assert.Equal(new[] { "places", "places|Europe", "places|Europe|Paris" }, variant.Keywords.OrderBy(k => k));

            Assert.True(variant.RenameKeywordAndDescendants("places|Europe", "places|EU"));
            Assert.Equal(new[] { "places", "places|EU", "places|EU|Paris" }, variant.Keywords.OrderBy(k => k));

            // Moving Paris under cities creates cities as its new parent and leaves places|EU
            // behind.
            Assert.True(variant.MoveKeywordsAndDescendants(new[] { "places|EU|Paris" }, "cities"));
            Assert.Equal(new[] { "cities", "cities|Paris", "places", "places|EU" }, variant.Keywords.OrderBy(k => k));

            // Removing places also takes places|EU, while cities|Paris, no longer under places,
            // stays.
            Assert.True(variant.RemoveKeywordAndDescendants("places"));
            Assert.Equal(new[] { "cities", "cities|Paris" }, variant.Keywords.OrderBy(k => k));
            Assert.Equal(new[] { "cities", "cities|Paris" }, variant.GetVariantKeywords().Select(k => k.Path).OrderBy(p => p));
        }
        finally
        {
            document.Dispose();
        }
    }
}
