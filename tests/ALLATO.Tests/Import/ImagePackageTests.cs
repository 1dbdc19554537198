/*
 * Packs a small raw file into an image package in a per-test temporary folder. It then reads the
 * raw's name back from the package, adds and removes an ICC profile, and unpacks the raw to a new
 * path. The package file is built once and reused by every later call, so the order of the steps
 * matters.
 */
using System;
using System.IO;
using ALLATO.Core.Package;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class ImagePackageTests : IDisposable
    {
        /// <summary>
        /// Each xUnit test gets its own instance, so the random 32-hex-digit folder name keeps
        /// parallel runs apart.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "eip-" + Guid.NewGuid().ToString("N"));

        public ImagePackageTests() => Directory.CreateDirectory(m_dir);

        /// <summary>
        /// The recursive delete also removes the package and the unpacked copy the test leaves
        /// behind.
        /// </summary>
        public void Dispose() => Directory.Delete(m_dir, true);

        [Fact]
        public void ImagePackedWithProfilesIsUnpackedAsItsRawFile()
        {
            string raw = Path.Combine(m_dir, "IMG_1.cr2");
            File.WriteAllBytes(raw, new byte[] { 1, 2, 3 });
            string package = Path.Combine(m_dir, "A.eip");

            Assert.True(PackageManager.PackImage(package, raw));
            // With a callback returning false the pack reports failure, yet the package written by
            // the line above is still read as a package below.
            Assert.False(PackageManager.PackImage(package, raw, null, () => false));
            Assert.True(PackageManager.IsPackageFile(package));
            Assert.Equal("IMG_1.cr2", PackageManager.GetRawFileNameFromPackage(package));

            Assert.True(PackageManager.UpdateIccInPackage(package, new byte[] { 7 }, "sRGB"));
            // The profile stored under "sRGB" is expected back when asked for by its file name
            // with the ".icc" extension.
            Assert.Equal(new byte[] { 7 }, PackageManager.GetICCStream(package, "sRGB.icc").ToArray());
            Assert.True(PackageManager.RemoveICCFileFromPackage(package, "sRGB"));
            Assert.Null(PackageManager.GetICCStream(package, "sRGB"));
            Assert.Null(PackageManager.GetLCCStream(package, "Lens", 0u));

            string unpacked = Path.Combine(m_dir, "A.cr2");
            PackageManager.UnpackRawFile(package, unpacked);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(unpacked));
            // Unpacking onto the file written just above must throw rather than overwrite it.
            Assert.Throws<IOException>(() => PackageManager.UnpackRawFile(package, unpacked));
            // A plain raw file is not a package, so its name comes back as an empty string rather
            // than null.
            Assert.Equal(string.Empty, PackageManager.GetRawFileNameFromPackage(raw));
        }
    }
}
