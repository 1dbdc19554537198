/*
 * Covers CsvWriter and ZipServices together. A CSV written onto a name that is taken must land
 * beside the existing file under a numbered name. Both files must survive a zip and unzip round
 * trip. Values containing the delimiter, a quote or a newline must be quoted, with inner quotes
 * doubled.
 */
using System;
using System.IO;
using ALLATO.Framework.IO;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class FileServicesTests
    {
        [Fact]
        public void CsvGoesToAFreeNameAndZipsRoundTrip()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var source = Path.Combine(root, "source");
            Directory.CreateDirectory(source);
            var csvPath = Path.Combine(source, "data.csv");
            // Taking data.csv first forces WriteToFile to choose a free name, which is expected to
            // be "data (1).csv".
            File.WriteAllText(csvPath, "taken");

            var csv = new CsvWriter(";");
            csv.WriteLine(new[] { "a", "b" });
            csv.WriteToFile(csvPath);

            var zipPath = Path.Combine(root, "data.zip");
            var target = Path.Combine(root, "target");
            var zip = new ZipServices();
            zip.CreateFromDirectory(source, zipPath);
            zip.ExtractToDirectory(zipPath, target);

            Assert.Equal("taken", File.ReadAllText(Path.Combine(target, "data.csv")));
            Assert.Equal("a;b" + Environment.NewLine, File.ReadAllText(Path.Combine(target, "data (1).csv")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void CsvValuesHoldingTheDelimiterAQuoteOrALineBreakAreQuoted()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            var csv = new CsvWriter(";");
            csv.WriteLine(new[] { "a;b", "say \"hi\"", "two\nlines", "plain" });
            csv.WriteToFile(path);

            // Each quote inside a value becomes two quotes within the quoted field. The value with
            // a bare \n is quoted but keeps the \n as it is, and the line ends with
            // Environment.NewLine.
            Assert.Equal("\"a;b\";\"say \"\"hi\"\"\";\"two\nlines\";plain" + Environment.NewLine, File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
