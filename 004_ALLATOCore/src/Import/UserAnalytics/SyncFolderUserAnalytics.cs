/*
 * Sends sync analytics events through the injected monitor, and each method records one fixed
 * event only when all of its boolean conditions hold. The three subfolder methods split on whether
 * subfolders are included and whether that choice was already known, and each requires that images
 * can be imported or removed.
 */
using ALLATO.Framework.UserAnalytics;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.UserAnalytics {
	public class SyncFolderUserAnalytics {
		[NotNull]
		private readonly IUserAnalyticsMonitor m_analyticsMonitor;

		public SyncFolderUserAnalytics([NotNull] IUserAnalyticsMonitor argAnalyticsMonitor) {
			m_analyticsMonitor = argAnalyticsMonitor;
		}

		public void TrackSyncWithoutSubfolders(bool argIncludeSubfolders,
			bool argCanImportOrRemoveImages) {
			// Takes no Known flag, so an exclusion is recorded whether or not the choice was
			// known.
			if (argIncludeSubfolders == false && argCanImportOrRemoveImages == true) {
				m_analyticsMonitor.TrackFeature("Document|Import|Sync", "Without Subfolders");
			}
		}

		public void TrackSyncIncludeSubfolders(bool argIncludeSubfolders, bool argIncludeSubfoldersKnown,
			bool argCanImportOrRemoveImages) {
			// Differs from the Known variant below only in argIncludeSubfoldersKnown, so given the
			// same arguments at most one of the two fires.
			if (argIncludeSubfolders == true && argIncludeSubfoldersKnown == false && argCanImportOrRemoveImages == true) {
				m_analyticsMonitor.TrackFeature("Document|Import|Sync", "Include Subfolders");
			}
		}
		
		public void TrackSyncIncludeSubfoldersKnown(bool argIncludeSubfolders, bool argIncludeSubfoldersKnown,
			bool argCanImportOrRemoveImages) {
			if (argIncludeSubfolders == true && argIncludeSubfoldersKnown == true && argCanImportOrRemoveImages == true) {
				m_analyticsMonitor.TrackFeature("Document|Import|Sync", "Include Subfolders Known");
			}
		}

		/// <summary>
		/// All three flags must be true, and any false leaves nothing recorded.
		/// </summary>
		public void TrackSyncShowImporter(bool argImportNewImages, bool argImportWithImporter, bool argCanImportImages) {
			if (argImportNewImages == true && argImportWithImporter == true && argCanImportImages == true) {
				m_analyticsMonitor.TrackFeature("Document|Import|Sync", "Show Importer");
			}
		}
		
		public void TrackSyncShowImporterFinalized(bool argImporterFlow) {
			if (argImporterFlow == true) {
				m_analyticsMonitor.TrackFeature("Document|Import|Sync", "Show Importer Finalized");
			}
		}

	}
}
