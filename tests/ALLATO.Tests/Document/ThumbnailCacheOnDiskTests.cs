using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using Xunit;

namespace ALLATO.Tests.Document;

/// <summary>
/// A thumbnail in the disk cache is read back as a bitmap; a file in its place that isn't a picture is
/// dropped from the cache so the thumbnail is made again. (Saving goes through EXIF property items, which
/// Mono's System.Drawing can't set on a bitmap made in memory: see the README.)
/// </summary>
public class ThumbnailCacheOnDiskTests : DocumentHost
{
    [Fact]
    public void CachedThumbnailIsReadAndABadFileIsDropped()
    {
        string file = Path.Combine(m_folder, "00000007.cot");
        using (var thumbnail = new Bitmap(160, 120))
            thumbnail.Save(file, ImageFormat.Jpeg);

        using (Bitmap read = ThumbnailCacheOnDisk.LoadThumbFromDisk(file, out var counters, out var crop))
        {
            Assert.NotNull(read);
            Assert.Equal(new Size(160, 120), read.Size);
            Assert.Null(counters);
            Assert.Equal(Rectangle.Empty, crop);
        }
        Assert.True(File.Exists(file));

        File.WriteAllText(file, "not a picture");
        Assert.Null(ThumbnailCacheOnDisk.LoadThumbFromDisk(file, out _, out _));
        Assert.False(File.Exists(file));
    }
}
