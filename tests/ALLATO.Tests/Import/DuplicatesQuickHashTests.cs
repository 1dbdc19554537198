/*
 * Checks the two modes of HashGeneratorStream on 200 KiB files built from three bands of bytes, so
 * that files can differ only at the start, only at the end or only in between. With false as the
 * first argument, the hash must tell apart head and tail changes but ignore the middle. With true,
 * it must see the middle as well.
 */
using System;
using System.IO;
using ALLATO.Core.Import.Hashing;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class DuplicatesQuickHashTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "quickhash-" + Guid.NewGuid().ToString("N"));

        public DuplicatesQuickHashTests() => Directory.CreateDirectory(m_dir);

        public void Dispose() => Directory.Delete(m_dir, true);

        private string Write(string argName, byte argHead, byte argMiddle, byte argTail)
        {
            // 200 * 1024 = 204800 bytes: the first 65536 get argHead, the last 65536 get argTail,
            // and the 73728 in between get argMiddle.
            var data = new byte[200 * 1024];
            for (int i = 0; i < data.Length; i++)
                data[i] = i < 65536 ? argHead : i >= data.Length - 65536 ? argTail : argMiddle;
            string path = Path.Combine(m_dir, argName);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void QuickHashTellsFilesApartByHeadAndTailButNotByMiddle()
        {
            string a = Write("a.raw", 1, 5, 9);
            string otherHead = Write("b.raw", 2, 5, 9);
            string otherTail = Write("c.raw", 1, 5, 8);
            string otherMiddle = Write("d.raw", 1, 6, 9);

            string quick = HashGeneratorStream.GenerateSHAFromStream(false, a);
            Assert.NotEqual(quick, HashGeneratorStream.GenerateSHAFromStream(false, otherHead));
            Assert.NotEqual(quick, HashGeneratorStream.GenerateSHAFromStream(false, otherTail));
            // Files that differ only in the middle band must hash alike here, so this mode must
            // not read that band.
            Assert.Equal(quick, HashGeneratorStream.GenerateSHAFromStream(false, otherMiddle));
            Assert.NotEqual(HashGeneratorStream.GenerateSHAFromStream(true, a), HashGeneratorStream.GenerateSHAFromStream(true, otherMiddle));
            // A missing file is expected to give an empty string rather than an exception.
            Assert.Equal(string.Empty, HashGeneratorStream.GenerateSHAFromStream(true, Path.Combine(m_dir, "missing.raw")));
        }
    }
}
