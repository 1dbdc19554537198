/*
 * Mutable value type that gathers import counters, destination and document details. Being a
 * struct, it is copied on assignment and return, so edits to a copy stay local.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Import.Statistics {
	public struct ImportResults {
		public int ImagesCopied;
		public int CopiesFailed;
		public int BackupsFailed;
		public int DeletesFailed;
		public string DestinationRootDir;
		public string DestinationDir;
		public ICollection DestinationCollection;
		public IBriviVelDocument Document;
		public ImportOpenFolderBehaviour OpenFolderBehavior;
		public bool WarnAboutEips;
		public bool CouldNotFetchDirectoryContent;
		public int FoundDuplicates;
		public int FoundDuplicatesFromPreview;
		/// <summary>
		/// Duplicate counts and WarnAboutEips do not count as errors here.
		/// </summary>
		public bool HasErrors {
			get => CopiesFailed > 0 || BackupsFailed > 0 || DeletesFailed > 0;
		}
	}
}
