/*
 * Confirms duplicates by comparing the full hash of the incoming file with each candidate's full
 * hash. A candidate's stored RawImageFullHash is reused unless it is empty or out of date.
 * Otherwise it is recomputed from the candidate's file, stored on the image and, for persistent
 * images, written through the database model. The loop stops at the first match or on
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ALLATO.Core.Import.Hashing;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.ModelEntities.FeatureSpecific;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Steps {
	public class FullHashDuplicateCheckStep {
		private Func<bool, string, string> m_generateHashForFile;
		private IDuplicatesCheckerDBModel m_imageDbModel;

		public FullHashDuplicateCheckStep(Func<bool, string, string> argGenerateHashForFile,
			IDuplicatesCheckerDBModel argImageDbModel) {
			m_generateHashForFile = argGenerateHashForFile;
			m_imageDbModel = argImageDbModel;
		}

		public DuplicateCheckResult FullHashDuplicateCheck(string argFilePath,
			IReadOnlyList<IImage> argPotentialDuplicatesCandidates) {
			// A default token is never cancelled, so candidates are checked until the first match.
			return FullHashDuplicateCheck(argFilePath, argPotentialDuplicatesCandidates, default);
		}

		public DuplicateCheckResult FullHashDuplicateCheck(string argFilePath,
			IReadOnlyList<IImage> argPotentialDuplicatesCandidateFiles,
			CancellationToken argCancellationToken) {
			// Passes true as the hash function's first argument, where the quick-hash step passes
			// false.
			var generateHashResult =
				FileHashingDuplicateCheck.ReadFileAndGenerateHash(true, argFilePath, m_generateHashForFile);
			if (!generateHashResult.Success) {
				return DuplicateCheckResult.CreateFailed(generateHashResult.WarningMessage);
			}

			var hashOfCandidateFile = generateHashResult.FileHash;
			var warningMessages = new List<string>();
			List<IImage> listOfFinalDuplicates = new List<IImage>();

			foreach (var imgInLoadedCollection in argPotentialDuplicatesCandidateFiles) {
				if (argCancellationToken.IsCancellationRequested) {
					break;
				}

				string imgHashInLoadedCollection;

				// A ModifiedDate equal to HashGenerationDate keeps the stored hash, and only a
				// strictly later ModifiedDate forces rehashing.
				if (!string.IsNullOrEmpty(imgInLoadedCollection.RawImageFullHash)
				    && !(imgInLoadedCollection.ModifiedDate > imgInLoadedCollection.HashGenerationDate)) {
					// change hash only if image was changed since last time hash was generated
					imgHashInLoadedCollection = imgInLoadedCollection.RawImageFullHash;
				} else {
					var generateHashResultInMemory = FileHashingDuplicateCheck.ReadFileAndGenerateHash(true,
						imgInLoadedCollection.AbsoluteFileSystemPath, m_generateHashForFile);
					if (!generateHashResultInMemory.Success) {
						warningMessages.Add(generateHashResultInMemory.WarningMessage);
						// The candidate is skipped, but its warning later fails the whole result.
						continue;
					}

					imgHashInLoadedCollection = generateHashResultInMemory.FileHash;
					// The hash is stored on the image before the database update, so it stays
					// cached even if that update fails.
					imgInLoadedCollection.RawImageFullHash = imgHashInLoadedCollection;
					if (imgInLoadedCollection is IPersistencyImage persistentImage &&
					    !FileHashingDuplicateCheck.UpdateDBModel(m_imageDbModel, persistentImage)) {
						warningMessages.Add(
							$"{nameof(FileHashingDuplicateCheck)}.{nameof(FileHashingDuplicateCheck.UpdateDBModel)} " +
							$"failed for image: {imgInLoadedCollection.DisplayName}, (Full Hash)");
					}
				}

				if (string.Equals(imgHashInLoadedCollection, hashOfCandidateFile)) {
					listOfFinalDuplicates.Add(imgInLoadedCollection);
					break; // we may not do this, if we want to check also for duplicates in the last image collection
				}
			}

			// Warnings take precedence, so a match found alongside any warning is dropped and only
			// the warnings are returned. After a cancellation with no warnings, the matches found
			// so far come back as a success.
			return warningMessages.Count > 0
				? DuplicateCheckResult.CreateFailed(warningMessages)
				: DuplicateCheckResult.CreateSuccess(listOfFinalDuplicates);
		}
	}
}
