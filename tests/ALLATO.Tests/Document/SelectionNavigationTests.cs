/*
 * Builds a session with a folder collection of three JPEG files and moves its selection with both
 * navigators, then works on the selection directly. The folder is populated while a
 * RequestPopulateContents handle is held, and the list of filtered, visible variants taken
 * afterwards fixes the order every later assertion uses. Further checks cover variants from
 * another collection and an undoable add that the document's UndoManager removes again. The
 * finally block disposes the document even when an assertion fails.
 */
using ALLATO.Core;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Selection.Navigators;
using ALLATO.Core.Utilities;
using Xunit;

namespace ALLATO.Tests.Document;

/// <summary>
/// Selection and navigation: the navigators move the primary variant of a session folder's
/// selection; the unbound one stops at the ends, the wrapping one goes round.
/// </summary>
public class SelectionNavigationTests : DocumentHost
{
    [Fact]
    public void NavigatorsMoveThePrimaryVariantThroughTheFolder()
    {
        string shoot = Path.Combine(m_folder, "Shoot");
        Directory.CreateDirectory(shoot);
        foreach (var name in new[] { "a.jpg", "b.jpg", "c.jpg" })
            using (var bitmap = new System.Drawing.Bitmap(40, 30))
                bitmap.Save(Path.Combine(shoot, name), System.Drawing.Imaging.ImageFormat.Jpeg);

        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var folder = document.CreateCollection<IFolderCollection>(CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(shoot));
            document.AddCollection(folder);
            using (folder.RequestPopulateContents())
            {
                // The loop polls every 50 ms and ends on the count or the deadline without failing
                // itself; the count assertion below reports a timeout.
                var deadline = DateTime.Now.AddSeconds(30);
                while (folder.GetAllFilteredAndVisibleVariants().Count() < 3 && DateTime.Now < deadline)
                    Thread.Sleep(50);
            }
            var variants = folder.GetAllFilteredAndVisibleVariants().ToList();
            Assert.Equal(3, variants.Count);
            // Null when the folder has no primary variant.
            string Primary() => folder.PrimaryVariant?.Image.FileName;

            var unbound = new UnboundSelectionNavigator();
            // From the folder's state after loading, one step forward lands on the first variant.
            unbound.NavigateToNextPrimaryVariant(folder, 1);
            Assert.Equal(variants[0].Image.FileName, Primary());
            unbound.NavigateToNextPrimaryVariant(folder, 1);
            Assert.Equal(variants[1].Image.FileName, Primary());
            // A step of 5 from the second of three stops at the last instead of wrapping, and
            // navigation leaves only the primary selected.
            unbound.NavigateToNextPrimaryVariant(folder, 5);
            Assert.Equal(variants[2].Image.FileName, Primary());
            Assert.Single(folder.SelectedVariants);

            var wrapping = new WrappingSelectionNavigator();
            // From the last variant, +1 wraps to the first and -1 wraps back to the last.
            wrapping.NavigateToNextPrimaryVariant(folder, 1);
            Assert.Equal(variants[0].Image.FileName, Primary());
            wrapping.NavigateToNextPrimaryVariant(folder, -1);
            Assert.Equal(variants[2].Image.FileName, Primary());

            // With two selected, the wrapping navigator stays within the selection.
            folder.SelectedVariants.SelectOnly(variants[0], variants[2]);
            folder.SelectedVariants.SelectAndSetAsPrimary(variants[2]);
            // With [0] and [2] selected and [2] primary, +1 wraps to [0], skipping the unselected
            // [1], and both stay selected.
            wrapping.NavigateToNextPrimaryVariant(folder, 1);
            Assert.Equal(variants[0].Image.FileName, Primary());
            Assert.Equal(2, folder.SelectedVariants.Count);

            // A variant of another folder does not become current: the first one asked for stays.
            var outsider = AddFavouriteWithOneImage(document, "Other").GetAllVariants().Single();
            folder.SelectedVariants.SelectOnly(variants[1]);
            // The outsider comes from another collection, so asking for it leaves [1] current and
            // the only selection; in the mixed list below, only [2] is kept.
            folder.SelectedVariants.SelectAndSetAsPrimary(outsider);
            Assert.Same(variants[1], folder.SelectedVariants.Current);
            Assert.Same(variants[1], Assert.Single(folder.SelectedVariants));
            folder.SelectedVariants.SelectOnly(outsider, variants[2]);
            Assert.Same(variants[2], folder.SelectedVariants.Current);
            Assert.Same(variants[2], Assert.Single(folder.SelectedVariants));

            // A variant added undoably goes again on undo; one already selected changes nothing.
            folder.SelectedVariants.SelectOnly(variants[0]);
            // SelectUndoable adds [2] beside [0] and records an undo step in the document's
            // UndoManager.
            folder.SelectedVariants.SelectUndoable(variants[2]);
            Assert.Equal(new[] { variants[0], variants[2] }, folder.SelectedVariants);
            document.UndoManager.Undo();
            Assert.Same(variants[0], Assert.Single(folder.SelectedVariants));
            int changes = 0;
            // The handler is attached after the undo so it counts only the next call; selecting a
            // variant that is already there raises no CollectionChanged.
            folder.SelectedVariants.CollectionChanged += (s, e) => changes++;
            folder.SelectedVariants.SelectUndoable(variants[0]);
            Assert.Equal(0, changes);
            Assert.Same(variants[0], Assert.Single(folder.SelectedVariants));
        }
        finally
        {
            document.Dispose();
        }
    }
}
