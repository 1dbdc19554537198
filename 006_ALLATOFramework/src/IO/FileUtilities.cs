/*
 * Finds a free file name next to an intended path. It asks the injected file and directory
 * services whether the name exists and which numbered variants are taken, then lets Uniquify
 * choose the suffix. The parameterless constructor and DefaultInstance use the real file system,
 * and other callers can pass their own services.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using ALLATO.Framework.Extensions;

namespace ALLATO.Framework.IO
{
    [PublicAPI]
    public sealed class FileUtilities : IFileUtilities
    {
        [NotNull]
        public static readonly IFileUtilities DefaultInstance = new FileUtilities();
        private                readonly IFileServices m_fileServices;
        private                readonly IDirectoryServices m_directoryServices;

        public FileUtilities() : this(new FileServices(), new DirectoryServices()) {}

        public FileUtilities([NotNull] IFileServices argFileServices, [NotNull] IDirectoryServices argDirectoryServices)
        {
            m_fileServices      = argFileServices;
            m_directoryServices = argDirectoryServices;
        }


        [NotNull]
        public IFileServices FileServices => m_fileServices;

        [NotNull]
        public IDirectoryServices DirectoryServices => m_directoryServices;


        [NotNull]
        public string GetUniqueFilename([NotNull] [PathReference] string argIntendedFilePath, int argMaxIterations = 100)
        {
            // A name that is not yet taken comes back exactly as given, without the directory
            // prefix that is added below.
            if (m_fileServices.Exists(argIntendedFilePath) == false)
            {
                return argIntendedFilePath;
            }

            var intendedDirectory    = Path.GetDirectoryName(argIntendedFilePath);
            // An empty directory part becomes ".", so a taken "report.csv" comes back under ".\";
            // the backslash separator is appended here by hand.
            var directoryToSearch    = (string.IsNullOrEmpty(intendedDirectory) ? "." : intendedDirectory) + "\\";
            var intendedFileName     = Path.GetFileNameWithoutExtension(argIntendedFilePath);
            var intendedFileExtension = Path.GetExtension(argIntendedFilePath);

            // Names matching "name (*)ext" in the same folder, and the existing name itself, are
            // collected, so Uniquify knows which numbers are taken. The comparison ignores case.
            var filesFound = m_directoryServices.GetFiles(directoryToSearch,intendedFileName + " (*)" + intendedFileExtension, SearchOption.TopDirectoryOnly)
                                                .Select(f => Path.GetFileNameWithoutExtension(f)).Append(intendedFileName);

            // The " ({0})" pattern and the iteration limit go to Uniquify, which picks the final
            // name from the collected list.
            intendedFileName = intendedFileName.Uniquify(filesFound, StringComparer.OrdinalIgnoreCase, " ({0})", argMaxIterations);

            return directoryToSearch + intendedFileName + intendedFileExtension;
        }
    }
}
