/*
 * Finds potential duplicates of a file by size alone. The injected reader gives the file's length,
 * and images with an equal FileSize are gathered from the loaded collections and, when requested,
 * from the injected database lookup for that length. An equal size only marks an image as a
 * candidate, and a success may carry an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Steps {
	public class FileLengthDuplicateCheckStep {
		private Func<string, long> m_getFileLength;
		private Func<long, List<IImage>> m_checkAndFetchDuplicatesFromDB;

		public FileLengthDuplicateCheckStep([NotNull] Func<string, long> argGetFileLength,
			[NotNull] Func<long, List<IImage>> argCheckAndFetchDuplicatesFromDB) {
			m_getFileLength = argGetFileLength;
			m_checkAndFetchDuplicatesFromDB = argCheckAndFetchDuplicatesFromDB;
		}

		public DuplicateCheckResult DuplicateCheckCompareFileLength(
			[NotNull] List<IImage> imagesFromLoadedCollections, string argFilePath, bool argPerformDBCkeck) {
			try {
				var combinedPotentialDuplicates = new List<IImage>();
				var lengthOfCandidateFile = m_getFileLength(argFilePath);
				// Zero is treated as an unreadable length, so a zero-byte file always gives a
				// failed result.
				if (lengthOfCandidateFile == 0) {
					return DuplicateCheckResult.CreateFailed(
						$"{nameof(FileLengthDuplicateCheckStep)}.{nameof(DuplicateCheckCompareFileLength)} " +
						$"failed for image in path: {argFilePath}. Can not get the file length from stream");
				}

				if (imagesFromLoadedCollections.Any()) {
					// Images trashed permanently or in this session are not matched, as the
					// condition reads.
					var imagesFromLoadedCollectionsWithSameFileSize =
						imagesFromLoadedCollections?.Where(f => f.FileSize == lengthOfCandidateFile
						                                        && !f.IsImageTrashed && !f.IsSessionImageTrashed)
							.ToList();

					if (imagesFromLoadedCollectionsWithSameFileSize.Any()) {
						combinedPotentialDuplicates.AddRange(imagesFromLoadedCollectionsWithSameFileSize);
					}
				}

				if (argPerformDBCkeck) {
					// Database matches are appended without being checked against the
					// loaded-collection matches.
					combinedPotentialDuplicates.AddRange(
						m_checkAndFetchDuplicatesFromDB.Invoke(lengthOfCandidateFile));
				}

				return DuplicateCheckResult.CreateSuccess(combinedPotentialDuplicates);
			} catch (Exception) {
				return DuplicateCheckResult.CreateFailed(
					$"{nameof(FileLengthDuplicateCheckStep)}.{nameof(DuplicateCheckCompareFileLength)} " +
					$"failed for image in path: {argFilePath}");
			}
		}
	}
}
