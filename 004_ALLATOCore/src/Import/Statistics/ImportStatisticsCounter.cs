/*
 * Keeps one ImportResults and updates its counters from the flags of each per-image import result.
 * GetResults returns a copy of the struct, so later updates do not reach a result already fetched.
 */
namespace ALLATO.Core.Import.Statistics {
	internal class ImportStatisticsCounter {
		private ImportResults m_importResults;
		internal ImportResults GetResults() {
			return m_importResults;
		}

		/// <returns>True if statistics were changed and thus has to be visualized</returns>
		public bool CheckImportRaisedFlags(ImportImageResult argImportResults) {
			// Flags are checked independently, so a result with several flags raises several
			// counters. The three copy-failure flags all feed CopiesFailed yet leave the return
			// value false.
			var value = false;
			if (argImportResults.HasFlag(ImportImageResult.ImageAlreadyReferenced)) {
				m_importResults.CopiesFailed++;
			}

			if (argImportResults.HasFlag(ImportImageResult.FileNotFound)) {
				m_importResults.CopiesFailed++;
			}

			if (argImportResults.HasFlag(ImportImageResult.CopiesFailed)) {
				m_importResults.CopiesFailed++;
			}

			if (argImportResults.HasFlag(ImportImageResult.BackupFailed)) {
				m_importResults.BackupsFailed++;
				value = true;
			}

			if (argImportResults.HasFlag(ImportImageResult.DeleteFailed)) {
				m_importResults.DeletesFailed++;
				value = true;
			}
			
			if (argImportResults.HasFlag(ImportImageResult.Success)) {
				m_importResults.ImagesCopied++;
				value = true;
			}
			return value;
		}
	}
}
