/*
 * Exports one variant of a temporary JPEG image as a video colour profile package and checks the
 * zip it writes. The exporter is assembled by hand from its collaborators: directory services, a
 * temporary file manager, filtering, a reference image processor, and a recipe loader fed a
 * serialized JPEG recipe. It also takes writers for the profile, the metadata and the white
 * balance reference, plus zip services and analytics. The image engine is started before the
 * exporter is built.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.ImageCore;
using ALLATO.Core;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Interfaces;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Video;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.IO;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.UserAnalytics;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Import
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so this test does
    /// not share the image engine with a concurrent one.
    /// </summary>
    [Collection("Image engine")]
    public class VideoColorProfileExportTests
    {
        [Fact]
        public void AVariantIsExportedAsAVideoColorProfilePackage()
        {
            // A GUID names the folder, so runs cannot clash; the finally block deletes it with
            // everything in it.
            string dir = Path.Combine(Path.GetTempPath(), "videoprofile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // A temporary image of a JPEG file and its variant, as the program edits them.
                string jpg = Path.Combine(dir, "a.jpg");
                using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
                IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
                var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true),
                    undoManager: new UndoManager(new StandardMessageBus()));
                // Uses the image's first variant if it has one, and otherwise creates one for the
                // current engine.
                ICoreVariant variant = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
                variant.SetValue("Exposure", 0.5f);
                // The preview proxy, which the host has made by the time a variant is shown.
                File.Copy(jpg, image.ProxyPath);

                // The reference image's recipe, as the host keeps it: a JPEG at full size.
                var recipe = new DestinationProcessingSettings(new McRecipe(), null) { FileType = FileFormat.Jpg };
                // The recipe is written out as text because the recipe loader below takes it as a
                // string.
                McRecipePersistency.WriteToString(out string recipeText, recipe.McRecipeCopy);

                // The image engine, which the host starts before anything is processed.
                ImageCore.StaticInit();
                var directories = new DirectoryServices();
                using var exporter = new VideoColorProfileExporter(directories, new TemporaryFileManager("ALLATO.Tests.VideoProfile"),
                    new VideoProfileFiltering(), new ReferenceImageFileProcessor(new ImageCoreProcessor()),
                    new VideoColorProfileRecipeLoader(new ColorProfileLibrary(dir, dir, dir), null, recipeText),
                    new VideoColorProfileWriter(directories, p => new StreamWriter(p)), new VideoColorProfileMetadataWriter(directories, p => new StreamWriter(p)),
                    new WhiteBalanceReferenceWriter(directories), new ZipServices(), UserAnalyticsMonitor.DefaultInstance);

                // The package path is built from the out folder and the name look; Export writes
                // the file that the zip check then opens.
                var package = FileExtensions.GetVideoColorProfilePackageFilePath(Path.Combine(dir, "out"), "look");
                // The same variant is passed in both variant positions that Export takes.
                var result = exporter.Export(variant, variant, new AuthorInfo("ALLATO", "ALLATO"), package);

                // The export's user message is the failure text, so a failed export reports its
                // reason.
                Assert.True(result.IsSuccess, result.UserMessage);
                using var zip = ZipFile.OpenRead(package.FullFilePath);
                // Entry names are sorted ordinally before the comparison, so the check does not
                // depend on the order the zip stores them in.
                Assert.Equal(new[] { "metadata.json", "reference.jpeg", "settings.cos", "wb-reference.icst" },
                    zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
