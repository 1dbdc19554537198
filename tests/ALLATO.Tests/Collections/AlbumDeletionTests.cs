/*
 * Checks that deleting an album's variants, with a handler that confirms and picks the trash,
 * reports the image's file through the completion callback. The test builds a catalog document,
 * saves a small JPEG, makes an image from it with a variant, injects the image, puts its variants
 * into a new album and then deletes them. TrashChoice serves as both the message handler and the
 * process token, answering every confirmation with yes and choosing the trash.
 */
using ALLATO.Core;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Collections;

/// <summary>A catalog album's variants deleted to the trash, with the user's choice of the trash.</summary>
public class AlbumDeletionTests : DocumentHost
{
    [Fact]
    public void TrashingAnAlbumsVariantsReportsTheTrashedFiles()
    {
        var catalog = (ICatalogDocument)CreateDocument(Path.Combine(m_folder, "Trash.cocatalogdb"), BriviVelDocumentType.Catalog);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
            string file = Path.Combine(m_folder, "a.jpg");
            // A real 30 by 20 JPEG is written so the catalog has a file on disk to build the image
            // from.
            using (var bitmap = new System.Drawing.Bitmap(30, 20))
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            var image = catalog.CreateIImage(file, false);
            // Gives the image a variant, so image.Variants is not empty when it is added to the
            // album and later deleted.
            catalog.CreateVariantForImageIfNoVariantsInserted(image);
            Assert.True(catalog.InjectImage(image));
            var album = catalog.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Album"));
            catalog.AddCollection(album);
            album.AddVariants(image.Variants);

            var trashed = new List<string>();
            // The same handler type is passed for both handler arguments; the callback collects
            // the reported files, and the assertion expects exactly the one JPEG path.
            album.DeleteVariants(image.Variants.ToList(), new TrashChoice(), new TrashChoice(), SilentModeOptions.None, (files, operations) => trashed.AddRange(files));
            Assert.Equal(new[] { file }, trashed);
        }
        finally
        {
            // Disposed in finally so the document is released even when an assertion above fails.
            catalog.Dispose();
        }
    }

    /// <summary>The user confirms and picks the trash.</summary>
    private sealed class TrashChoice : IVariantDeletionMessageHandler, IDeletionProcessToken
    {
        public bool ConfirmVariantsDeletion(IEnumerable<IVariant> argVariants, IDeletionProcessToken argHandlerToken) => true;
        public void VariantsRemoveFailed(IEnumerable<IVariant> argVariants, IDeletionProcessToken argHandlerToken) { }
        /// <summary>
        /// Always answers Trash with no silent mode, whatever options are offered.
        /// </summary>
        public ImageDeletionOptions ConfirmImagesDeletion(IReadOnlyCollection<IImage> images, ImageDeletionOptions availableOptions, object token, out SilentModeOptions silentModeOptions)
        {
            silentModeOptions = SilentModeOptions.None;
            return ImageDeletionOptions.Trash;
        }
        public void ImagesDeletionFailed(IReadOnlyCollection<IImage> imagesThatFailed, ImageDeletionOptions optionUsed, object token) { }
        public bool ChangeSelectionBeforeConfirmationToAffectedItems => false;
        public void OnCatalogReferencedImageDeleted() { }
        public DeletionMethodSelectionOptions HowToSelectDeletionMethod => DeletionMethodSelectionOptions.Trash;
        public bool UserHasAlreadyIndicatedThatSheWantsReferencedImagesToBeUnreferenced => false;
        public ICollection CollectionRequestStarted => null;
        public IBriviVelDocument DocumentRequestStarted => null;
    }
}
