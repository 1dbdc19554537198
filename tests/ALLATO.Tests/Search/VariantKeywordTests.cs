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
        string shoot = Path.Combine(m_folder, "Shoot");
        Directory.CreateDirectory(shoot);
        using (var bitmap = new System.Drawing.Bitmap(40, 30))
            bitmap.Save(Path.Combine(shoot, "a.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);

        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var folder = document.CreateCollection<IFolderCollection>(CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(shoot));
            document.AddCollection(folder);
            using (folder.RequestPopulateContents())
            {
                var deadline = DateTime.Now.AddSeconds(30);
                while (folder.GetAllVariants().Count < 1 && DateTime.Now < deadline)
                    Thread.Sleep(50);
            }
            IVariant variant = folder.GetAllVariants().Single();

            variant.AddKeywordAndAncestors("places|Europe|Paris");
            Assert.Equal(new[] { "places", "places|Europe", "places|Europe|Paris" }, variant.Keywords.OrderBy(k => k));

            Assert.True(variant.RenameKeywordAndDescendants("places|Europe", "places|EU"));
            Assert.Equal(new[] { "places", "places|EU", "places|EU|Paris" }, variant.Keywords.OrderBy(k => k));

            Assert.True(variant.MoveKeywordsAndDescendants(new[] { "places|EU|Paris" }, "cities"));
            Assert.Equal(new[] { "cities", "cities|Paris", "places", "places|EU" }, variant.Keywords.OrderBy(k => k));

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
