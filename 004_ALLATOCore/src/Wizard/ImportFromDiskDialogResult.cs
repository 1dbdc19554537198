/*
 * Result of an import-from-disk dialog: a success flag and the selected files. It is built only
 * through ReturnTrue or ReturnFalse, and ReturnFalse gives an empty array rather than null.
 */
using ALLATO.Framework;

namespace ALLATO.Core.Wizard
{
    public sealed class ImportFromDiskDialogResult
    {
        public bool Success { get; }
        public string[] Files { get; }

        private ImportFromDiskDialogResult(bool argResult, string[] argSelectedFiles)
        {
            Success = argResult;
            Files = argSelectedFiles;
        }

        public static ImportFromDiskDialogResult ReturnTrue(string[] argFiles)
        {
            return new ImportFromDiskDialogResult(true, argFiles);
        }

        public static ImportFromDiskDialogResult ReturnFalse()
        {
            return new ImportFromDiskDialogResult(false, System.Array.Empty<string>());
        }
    }
}
