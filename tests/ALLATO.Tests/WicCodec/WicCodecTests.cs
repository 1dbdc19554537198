/*
 * Tests an image codec through the same COM calls a Windows Imaging Component host would make,
 * plus a sidecar lookup helper. Each test builds a 320×200 TIFF in its own temporary folder and
 * feeds it to the decoder through FileIStream, a read-only COM stream over the file. The codec's
 * WIC interop types are created and passed by reflection. CopiedPixels hands a pinned buffer
 * prefilled with 7s to CopyPixels, so any byte the codec leaves unwritten stays 7 and fails the
 * zero check. The sidecar test checks which .xmp files are paired with a raw file and where they
 * would move.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using GARTARO.WICCODEC.CODEC;
using Xunit;

namespace ALLATO.Tests.WicCodec;

public class WicCodecTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per instance gives each test its own folder, since xUnit builds a new class
    /// instance for every test.
    /// </summary>
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "wiccodec-" + Guid.NewGuid().ToString("N"));

    public WicCodecTests() => Directory.CreateDirectory(m_folder);

    /// <summary>
    /// Recursive delete removes the generated TIFFs and sidecars after each test.
    /// </summary>
    public void Dispose() => Directory.Delete(m_folder, true);

    /// <summary>
    /// A raw file of the TIFF container kind (its first bytes make the codec take it for MOS).
    /// </summary>
    private string RawFile(string name)
    {
        string path = Path.Combine(m_folder, name);
        // A new Bitmap starts all zero bytes, which is why the pixel checks expect 0; the 320×200
        // size is what the size and row assertions rely on.
        using var bitmap = new Bitmap(320, 200);
        bitmap.Save(path, ImageFormat.Tiff);
        return path;
    }

    /// <summary>
    /// The frame's pixels copied into a buffer of the given rows of 320 pixels, which starts filled with 7s.
    /// </summary>
    private static byte[] CopiedPixels(object frame, object rect, int rows)
    {
        // With 10 rows this is 320 × 4 × 10 = 12800 bytes, all set to 7.
        var pixels = Enumerable.Repeat((byte)7, 320 * 4 * rows).ToArray();
        // Pinning keeps the garbage collector from moving the array while the codec writes through
        // the raw address.
        var pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        try
        {
            // Arguments are the rectangle, a stride of 1280 bytes per row, the buffer length and
            // the pinned address.
            frame.GetType().GetMethod("CopyPixels").Invoke(frame, new[] { rect, 320u * 4, (uint)pixels.Length, pinned.AddrOfPinnedObject() });
        }
        finally
        {
            // Freed in finally so the handle is released even when Invoke throws.
            pinned.Free();
        }
        return pixels;
    }

    [Fact]
    public void RawFileOpensThroughTheCodecAndOtherFilesAreRefused()
    {
        var decoder = new WICBitmapDecoder();
        using (var stream = new FileIStream(RawFile("a.mos")))
        {
            // Asked before Initialize, on a stream that is still at its start.
            decoder.QueryCapability(stream, out uint capability);
            Assert.Equal(27u, capability);

            // WICDecodeOptions and WICRect are the codec's embedded interop types; a host outside it makes them by reflection.
            var options = Enum.ToObject(typeof(WICBitmapDecoder).Assembly.GetType("WIC.WICDecodeOptions"), 0);
            typeof(WICBitmapDecoder).GetMethod("Initialize").Invoke(decoder, new[] { stream, options });
            // Frame 0 is the only frame requested.
            decoder.GetFrame(0, out var frame);
            uint width = 0, height = 0;
            frame.GetSize(ref width, ref height);
            Assert.Equal((320u, 200u), (width, height));

            // rect is a boxed struct, so FieldInfo.SetValue changes that box in place and the
            // values reach CopyPixels; X and Y stay 0, so only the top 10 rows are copied.
            object rect = Activator.CreateInstance(typeof(WICBitmapDecoder).Assembly.GetType("WIC.WICRect"));
            rect.GetType().GetField("Width").SetValue(rect, 320);
            rect.GetType().GetField("Height").SetValue(rect, 10);
            var pixels = CopiedPixels(frame, rect, 10);
            // Every fourth byte of each 4-byte pixel is left out; all other bytes must have been
            // overwritten from 7 to 0.
            Assert.All(pixels.Where((b, i) => i % 4 != 3), b => Assert.Equal(0, b));
            decoder.Dispose();
        }

        string text = Path.Combine(m_folder, "notes.txt");
        File.WriteAllText(text, "not an image");
        using (var stream = new FileIStream(text))
        {
            // A file that is not an image is rejected by QueryCapability with a COMException.
            Assert.Throws<COMException>(() => new WICBitmapDecoder().QueryCapability(stream, out _));
        }
    }

    [Fact]
    public void AnEmptyRectangleCopiesTheWholeImage()
    {
        var decoder = new WICBitmapDecoder();
        using (var stream = new FileIStream(RawFile("c.mos")))
        {
            var options = Enum.ToObject(typeof(WICBitmapDecoder).Assembly.GetType("WIC.WICDecodeOptions"), 0);
            typeof(WICBitmapDecoder).GetMethod("Initialize").Invoke(decoder, new[] { stream, options });
            decoder.GetFrame(0, out var frame);

            // WIC asks for the whole image with an empty rectangle.
            object rect = Activator.CreateInstance(typeof(WICBitmapDecoder).Assembly.GetType("WIC.WICRect"));
            // 200 rows make a buffer of 320 × 4 × 200 = 256000 bytes, which only a whole-image
            // copy fills.
            var pixels = CopiedPixels(frame, rect, 200);
            Assert.All(pixels.Where((b, i) => i % 4 != 3), b => Assert.Equal(0, b));
            decoder.Dispose();
        }
    }

    [Fact]
    public void SidecarsOfAFileAreListed()
    {
        string raw = RawFile("b.mos");
        File.WriteAllText(Path.Combine(m_folder, "b.xmp"), "<x:xmpmeta xmlns:x='adobe:ns:meta/'/>");
        File.WriteAllText(Path.Combine(m_folder, "c.xmp"), "another image's");

        new APPCoreUtilities().GetSideCars(raw, Path.Combine(m_folder, "moved", "d.mos"), out var sidecars, out var destinations);

        // Only b.xmp shares the raw file's base name, so c.xmp is not listed.
        Assert.Equal(new[] { Path.Combine(m_folder, "b.xmp") }, sidecars);
        // The destination sidecar takes the destination's folder and base name, which gives
        // moved/d.xmp.
        Assert.Equal(new[] { Path.Combine(m_folder, "moved", "d.xmp") }, destinations);
    }

    /// <summary>
    /// A COM stream over a file, as a WIC host hands one to a codec.
    /// </summary>
    private sealed class FileIStream : IStream, IDisposable
    {
        private readonly FileStream m_file;

        public FileIStream(string path) => m_file = File.OpenRead(path);

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // No more than pv can hold is read into the start of pv.
            int read = m_file.Read(pv, 0, Math.Min(cb, pv.Length));
            // The count pointer may be null, so it is only written when the caller passed one.
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, read);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The COM origin values 0, 1 and 2 line up with SeekOrigin's Begin, Current and End,
            // so a plain cast works.
            long position = m_file.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, position);
        }

        /// <summary>
        /// Only the size and type are filled in; the stream reports no name or times.
        /// </summary>
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) =>
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { cbSize = m_file.Length, type = 2 };

        /// <summary>
        /// Write operations are refused, while Commit and Revert do nothing because nothing is ever
        /// written.
        /// </summary>
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) => throw new NotSupportedException();
        public void SetSize(long libNewSize) => throw new NotSupportedException();
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();
        public void UnlockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();
        public void Clone(out IStream ppstm) => throw new NotSupportedException();
        public void Dispose() => m_file.Dispose();
    }
}
