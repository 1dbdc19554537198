/*
 * Checks TemporaryFileManager with a unique prefix. A temp file is expected in a folder named
 * after the prefix plus "1", directly under the system temp path. A temp subfolder is created as
 * well, and TryToDeleteAllTempFiles must remove both.
 */
using System;
using System.IO;
using ALLATO.Framework;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class TemporaryFileManagerTests
    {
        [Fact]
        public void TempFilesComeInTheRunsOwnFolderAndGoWithIt()
        {
            // A GUID in the prefix keeps this run's folder apart from any other.
            var prefix = "ALLATOTemp" + Guid.NewGuid().ToString("N");
            var manager = new TemporaryFileManager(prefix);

            var tempFile = manager.GetTempFile();
            var tempFolder = manager.GetTempSubDirectory();

            Assert.True(File.Exists(tempFile));
            Assert.Equal(Path.Combine(Path.GetTempPath(), prefix + "1"), Path.GetDirectoryName(tempFile));
            Assert.True(Directory.Exists(tempFolder));
            manager.TryToDeleteAllTempFiles();
            Assert.False(File.Exists(tempFile));
            Assert.False(Directory.Exists(tempFolder));
        }
    }
}
