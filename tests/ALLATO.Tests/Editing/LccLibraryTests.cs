/*
 * Scans a temporary folder for lens cast calibration profiles and expects the names of the .lcc
 * files, sorted and without their extension, with other files left out.
 */
using ALLATO.Core.LCC;
using Xunit;

namespace ALLATO.Tests.Editing;

public class LccLibraryTests
{
    [Fact]
    public void LibraryFolderScanListsTheLccProfilesByName()
    {
        string folder = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Lcc." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllText(Path.Combine(folder, "Studio A.lcc"), "lcc");
            File.WriteAllText(Path.Combine(folder, "Bench.lcc"), "lcc");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a profile");

            var library = new LccManagementBase(folder);
            // This call returns an empty collection for this folder before the names are read.
            Assert.Empty(library.InitializeLibraryProfiles());

            Assert.Equal(new[] { "Bench", "Studio A" }, library.LCCNamesInLibrary);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
