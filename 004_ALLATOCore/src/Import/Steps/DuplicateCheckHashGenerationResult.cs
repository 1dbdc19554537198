/*
 * Carries the outcome of hashing one file for duplicate checking. The private constructor leaves
 * only the two factories, so a success always has an empty warning and a failure always has an
 * empty hash.
 */
namespace ALLATO.Core.Import.Steps {
	public class DuplicateCheckHashGenerationResult {
		public readonly string FileHash;

		public readonly bool Success;

		public readonly string WarningMessage;

		private DuplicateCheckHashGenerationResult(bool argSuccess, string argFileHash, string argWarningMessage) {
			Success = argSuccess;
			FileHash = argFileHash;
			WarningMessage = argWarningMessage;
		}

		public static DuplicateCheckHashGenerationResult CreateHashGenerationSuccess(string argFileHash) {
			return new DuplicateCheckHashGenerationResult(true, argFileHash, string.Empty);
		}

		public static DuplicateCheckHashGenerationResult CreateHashGenerationFailed(string argWarningMessage) {
			return new DuplicateCheckHashGenerationResult(false, string.Empty, argWarningMessage);
		}
	}
}
