/*
 * Deletes an imported source image and its companion files, and reports the outcome as a bool. Run
 * calls EraseSourceImage, which wraps DeleteImage and turns any exception into a logged error and
 * false. DeleteImage removes the raw file first, then the session files the location provider
 * derives from its path, then the sidecar files.
 */
using System;
using System.IO;
using ALLATO.Core.Interfaces;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Steps {
	internal class EraseSourceImagesImporterStep {
		[NotNull] private readonly SessionFileLocationsProviderFactory m_fileLocationProvider;

		/// <summary>
		/// May be null, and then failures show only through the false return.
		/// </summary>
		[CanBeNull] private readonly IEventLogger m_eventLogger;

		public EraseSourceImagesImporterStep(
			[NotNull] SessionFileLocationsProviderFactory argFileLocationProvider,
			[CanBeNull] IEventLogger argEventLogger) {
			m_fileLocationProvider = argFileLocationProvider;
			m_eventLogger = argEventLogger;
		}

		public bool Run(string argSourceFilePath) {
			return EraseSourceImage(argSourceFilePath, m_eventLogger);
		}

		private bool EraseSourceImage(string argSourceFilePath, IEventLogger argEventLogger) {
			try {
				// Deletion stops at the first exception, so files not yet reached stay on disk
				// while false is returned.
				DeleteImage(argSourceFilePath);
				return true;
			} catch (Exception ex) {
				argEventLogger?.LogError($"4. Deletion of {argSourceFilePath} failed during import.",
					ex.Message + Environment.NewLine + ex.StackTrace, true);
				return false;
			}
		}

		private void DeleteImage(string argImagePath) {
			File.Delete(argImagePath);
			var locationProvider = m_fileLocationProvider.SessionFilesLocationsFromRawFilePath(argImagePath, false, null,
				SessionFileLocationsProvider.NewestSettingsLocationVersion);
			foreach (var commonFile in new[] {
				         locationProvider.SettingsFile,
				         locationProvider.ProxyFile,
				         locationProvider.FocusMaskFile,
				         locationProvider.LocalAdjustmentsFile,
				         locationProvider.StrayHairRemovalFile
			         }) {
				// Session files are checked for existence before deletion, whereas sidecar paths
				// are deleted directly.
				if (File.Exists(commonFile)) {
					File.Delete(commonFile);
				}
			}

			var sidecarList = SideCarHelper.GetSideCarPaths(argImagePath);
			foreach (var sidecar in sidecarList) {
				File.Delete(sidecar);
			}
		}
	}
}
