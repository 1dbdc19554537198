/*
 * Creates a temporary JPEG image, gives its variant a title and two keywords, and builds a
 * MetadataInfo from that variant with the flag true. The test then looks up the title tag and the
 * keywords tag in the resulting IPTC block and expects each to appear exactly once.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using ALLATO.Core;
using ALLATO.FileSystem;
using GARTARO.COPE.Core.Metadata;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Metadata;

public class MetadataInfoTests
{
    /// <summary>
    /// A variant's IPTC block, with its settings: a title and two keywords give their tags. The constructor is
    /// internal and nothing in this version calls it, so the test reaches it by reflection.
    /// </summary>
    [Fact]
    public void AVariantsTitleAndKeywordsGiveTheirIptcTags()
    {
        // A GUID-named temporary folder, which the finally block removes together with its
        // contents.
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.MetadataInfo." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true));
            ICoreVariant variant = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            variant.IptcStatusTitle = "Harbour";
            variant.AddKeyword("sea");
            variant.AddKeyword("boat");

            // Instance and NonPublic binding lets Activator find the non-public constructor; the
            // argument array has to match its parameters in order: a variant, then a bool.
            var info = (MetadataInfo)Activator.CreateInstance(typeof(MetadataInfo), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { variant, true }, null);

            // Single throws if tag 517 is missing or repeated, so this asserts exactly one title
            // entry.
            var title = info.IPTCMetadataBlock.Single(t => t.TagId == 517);
            Assert.Equal((MetadataTag.DataType.String, "Harbour"), (title.Type, title.StringData[0]));
            var keywords = info.IPTCMetadataBlock.Single(t => t.TagId == 537);
            // Both keywords are held in the string data of a single tag, in the order they were
            // added.
            Assert.Equal(new[] { "sea", "boat" }, keywords.StringData);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
