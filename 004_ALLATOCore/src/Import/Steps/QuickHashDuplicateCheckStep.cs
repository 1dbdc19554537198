/*
 * Narrows candidate images by comparing a quick hash of the incoming file, made by the injected
 * function with false as its first argument, with each candidate's RawImageQuickHash. A missing or
 * stale quick hash is regenerated from the candidate's file, stored on the image and, for
 * persistent images, saved through the database model. Unlike the full-hash step, this step
 * examines every candidate, so all matches are returned. Any warning turns the result into a
 * failure with no images.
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
	public class QuickHashDuplicateCheckStep {
		private Func<bool, string, string> m_generateHashForFile;
		private IDuplicatesCheckerDBModel m_imageDbModel;

		public QuickHashDuplicateCheckStep([NotNull] Func<bool, string, string> argGenerateHashForFile,
			[NotNull] IDuplicatesCheckerDBModel argImageDBmodel) {
			m_generateHashForFile = argGenerateHashForFile;
			m_imageDbModel = argImageDBmodel;
		}

		public DuplicateCheckResult QuickHashDuplicateCheck(string argFilePath,
			IReadOnlyList<IImage> argPotentialDuplicatesCandidates) {
			// A default token is never cancelled, so every candidate is examined.
			return QuickHashDuplicateCheck(argFilePath, argPotentialDuplicatesCandidates, default);
		}

		public DuplicateCheckResult QuickHashDuplicateCheck(string argFilePath,
			IReadOnlyList<IImage> argPotentialDuplicatesCandidates, CancellationToken argCancellationToken) {
			var generateHashResult =
				FileHashingDuplicateCheck.ReadFileAndGenerateHash(false, argFilePath, m_generateHashForFile);
			if (!generateHashResult.Success) {
				return DuplicateCheckResult.CreateFailed(generateHashResult.WarningMessage);
			}

			var hashOfCandidateFile = generateHashResult.FileHash;
			var listOfFinalDuplicates = new List<IImage>();
			var warningMessages = new List<string>();

			foreach (var imgInLoadedCollection in argPotentialDuplicatesCandidates) {
				// Cancellation ends the loop, and if there are no warnings the matches gathered so
				// far are returned as a success.
				if (argCancellationToken.IsCancellationRequested) {
					break;
				}

				string imgHashInLoadedCollection;
				// The hash is regenerated only when HashGenerationDate is earlier than
				// ModifiedDate, so equal dates keep the stored quick hash, as in the full-hash
				// step.
				if (!string.IsNullOrEmpty(imgInLoadedCollection.RawImageQuickHash)
				    && !(imgInLoadedCollection.HashGenerationDate < imgInLoadedCollection.ModifiedDate)) {
					// change hash only if image was changed since last time hash was generated
					imgHashInLoadedCollection = imgInLoadedCollection.RawImageQuickHash;
				} else {
					// If file is not present in the Quick Hash column then we read and generate Quick hash, 
					// store it to db model and use it to check duplicates
					var generateHashResultInMemory = FileHashingDuplicateCheck.ReadFileAndGenerateHash(false,
						imgInLoadedCollection.AbsoluteFileSystemPath, m_generateHashForFile);
					if (!generateHashResultInMemory.Success) {
						warningMessages.Add(generateHashResultInMemory.WarningMessage);
						continue;
					}

					imgHashInLoadedCollection = generateHashResultInMemory.FileHash;
					// The hash is stored on the image before the database update, so it stays
					// cached even if that update fails.
					imgInLoadedCollection.RawImageQuickHash = imgHashInLoadedCollection;
					if (imgInLoadedCollection is IPersistencyImage persistentImage &&
					    !FileHashingDuplicateCheck.UpdateDBModel(m_imageDbModel, persistentImage)) {
						warningMessages.Add(
							$"{nameof(FileHashingDuplicateCheck)}.{nameof(FileHashingDuplicateCheck.UpdateDBModel)} " +
							$"failed for image: {imgInLoadedCollection.DisplayName}, (Quick Hash)");
					}
				}

				// There is no early exit here, so every candidate with the same quick hash is
				// returned.
				if (string.Equals(hashOfCandidateFile, imgHashInLoadedCollection)) {
					listOfFinalDuplicates.Add(imgInLoadedCollection);
				}
			}

			return warningMessages.Count > 0
				? DuplicateCheckResult.CreateFailed(warningMessages)
				: DuplicateCheckResult.CreateSuccess(listOfFinalDuplicates);
		}
	}
}
