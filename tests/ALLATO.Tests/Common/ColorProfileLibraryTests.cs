/*
 * Fills throwaway input, curve and output folders with generated ICC profiles, a file that is not
 * a profile and a curve file, then checks what ColorProfileLibrary finds in them by product ID and
 * file name. A second test saves an in-memory profile over a longer file and checks that only the
 * new bytes remain. Each test removes what it wrote in a finally block, so a failing assertion
 * leaves nothing behind.
 */
using System;
using System.IO;
using System.Linq;
using ALLATO.Common.ColorProfiles;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class ColorProfileLibraryTests
    {
        [Fact]
        public void ProfilesAndCurvesInFoldersAreFoundByProductAndName()
        {
            // A fresh GUID folder keeps separate runs from seeing each other's files.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string input = Path.Combine(root, "Input"), curves = Path.Combine(root, "Curves"), output = Path.Combine(root, "Output");
            Directory.CreateDirectory(Path.Combine(input, ColorProfileLibrary.CulturalHeritageFolderName));
            Directory.CreateDirectory(curves);
            Directory.CreateDirectory(output);
            try
            {
                File.WriteAllBytes(Path.Combine(input, "cam1-Studio.icc"), ImageCoreColorProfileTests.Profile("Studio"));
                File.WriteAllBytes(Path.Combine(input, ColorProfileLibrary.CulturalHeritageFolderName, "CAM1-Archive.icc"), ImageCoreColorProfileTests.Profile("Archive"));
                // This file is expected to be skipped, since only Archive and Studio are listed
                // for CAM1.
                File.WriteAllText(Path.Combine(input, "CAM1-Broken.icc"), "not a profile");
                File.WriteAllText(Path.Combine(curves, "CAM1-Linear.fcrv"), "curve");
                File.WriteAllBytes(Path.Combine(output, "web.icm"), ImageCoreColorProfileTests.Profile("sRGB IEC61966-2.1"));

                var library = new ColorProfileLibrary(input, curves, output);

                var product = library.GetProductFromID("CAM1");
                // The lower-case cam1 prefix of the Studio file still puts it under CAM1, so the
                // product ID is matched without regard to case.
                Assert.Equal(new[] { "Archive", "Studio" }, product.ColorProfiles.Select(p => p.DisplayName).OrderBy(n => n));
                // Only the profile outside the cultural-heritage folder is expected to count when
                // the licence is respected.
                Assert.Equal("Studio", product.ColorProfilesRespectingLicense.Single().DisplayName);
                // The lookup uses a different case from the file on disk, yet the path returned is
                // the one actually written.
                Assert.Equal(Path.Combine(input, "cam1-Studio.icc"), library.GetBundledInputColorProfile("CAM1-Studio.icc").Path);
                Assert.Equal("Linear", library.GetFilmCurve("CAM1-Linear.fcrv").DisplayName);
                // Assert.Same requires the product and the library to share one curve object, not
                // equal copies.
                Assert.Same(library.GetFilmCurve("CAM1-Linear.fcrv"), product.FilmCurves.Single());
                Assert.Null(library.GetProductFromID("CAM2"));
                Assert.Equal(Path.Combine(output, "web.icm"), library.SRGBProfilePath);
                Assert.Null(library.AdobeRGB1998ProfilePath);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AProfileSavedOverALongerFileLeavesOnlyItsOwnBytes()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".icc");
            try
            {
                // The old file is longer than the new profile, so any tail left by an overwrite
                // without truncation would fail the byte comparison.
                File.WriteAllBytes(path, ImageCoreColorProfileTests.Profile("A much longer profile description"));
                var bytes = ImageCoreColorProfileTests.Profile("Studio");
                var profile = new MemoryInputColorProfile(new MemoryStream(bytes), "CAM1-Studio", null, "CAM1-Studio.icc");

                Assert.True(profile.SaveToFile(path));
                Assert.Equal(bytes, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
