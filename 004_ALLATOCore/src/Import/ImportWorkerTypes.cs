using System.ComponentModel;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Import
{
    /// <summary>Encapsulates the outcome of an import-operation.</summary>
    public struct ImportResults
    {
        /// <summary>Number of images which were copied successfully.</summary>
        public int ImagesCopied;

        /// <summary>Number of images which could not be copied.</summary>
        public int CopiesFailed;

        /// <summary>Number of images which could not be backuped.</summary>
        public int BackupsFailed;

        /// <summary>Number of images which could not be deleted.</summary>
        public int DeletesFailed;

        /// <summary>Specifies the import directory.</summary>
        public string DestinationRootDir;

        /// <summary>Specifies the directory to which images were imported.</summary>
        public string DestinationDir;

        /// <summary>If set, contains the destination collection.</summary>
        public ICollection DestinationCollection;

        /// <summary>The catalog which encapsulates the import result.</summary>
        public IBriviVelDocument Document;

        /// <summary>Specifies how to browse the import result.</summary>
        public ImportOpenFolderBehaviour OpenFolderBehavior;

        /// <summary>Whether to warn about EIP-files or not.</summary>
        public bool WarnAboutEips;

        /// <summary>Specifies, whether BriviVel was able to retrieve the directory contents.</summary>
        public bool CouldNotFetchDirectoryContent;

        /// <summary>Specifies how many temporary duplicates were found during the import.</summary>
        public int FoundDuplicates;

        /// <summary>Specifies how many temporary duplicates were found from the preview itself.</summary>
        public int FoundDuplicatesFromPreview;

        /// <summary>
        /// Specifies whether the result contains errors.
        /// </summary>
        public bool HasErrors => CopiesFailed > 0 || BackupsFailed > 0 || DeletesFailed > 0;
    }

    /// <summary>This exception is thrown if an image is already referenced by the database.</summary>
    class ImageIsAlreadyReferencedByDatabaseException : System.Exception
    {
        /// <summary>Default constructor.</summary>
        public ImageIsAlreadyReferencedByDatabaseException()
        {
        }
    }

    /// <summary>Progress report arguments for the ImportWorker.</summary>
    public class ImportWorkerProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>Total number of files that are going to be imported.</summary>
        public int TotalFiles { get; private set; }

        /// <summary>Index of the current file (starting at 1).</summary>
        public int CurrentFile { get; private set; }

        /// <summary>
        /// Private constructor for ImportWorkerProgressChangedEventArgs
        /// </summary>
        /// <param name="argCurrentFile">Current file count</param>
        /// <param name="argTotalFiles">Total file count</param>
        /// <param name="argProgress">Progress percentage</param>
        /// <param name="argUserState">User defined object</param>
        private ImportWorkerProgressChangedEventArgs(int argCurrentFile, int argTotalFiles, int argProgress, object argUserState) : base(argProgress, argUserState)
        {
            // Both counts are stored exactly as passed; nothing here checks that CurrentFile stays
            // within 1..TotalFiles or that the percentage agrees with them.
            TotalFiles = argTotalFiles;
            // CurrentFile is documented as starting at 1, so the first file of ten reports
            // CurrentFile 1 and TotalFiles 10.
            CurrentFile = argCurrentFile;
        }
    }
}
