/*
 * Counts picking interactions through IncUserInteractions. TrackFeature then reports that count
 * along with the picked count, the unpicked count and the unpicked percentage of the active
 * collection's filtered stacks.
 */
using System;
using ALLATO.Framework.UserAnalytics;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.UserAnalytics {
	public class ImportPickingUserAnalytics : IImportPickingUserAnalytics {
		private int m_userInteractions = 0;
		public void IncUserInteractions() {
			m_userInteractions++;
		}

		public void TrackFeature([NotNull] IPickedImages argPickedImages) {
			var totalStacks = argPickedImages.ActiveCollection.FilteredStacks.Count;
			// Nothing is reported for an empty collection, which also keeps the division below
			// from dividing by zero.
			if (totalStacks == 0) {
				return;
			}
			var unpickedFilesSet = argPickedImages.CreatePickedFilesList();
			var pickedImages = argPickedImages.Count;
			// The marked items are the unpicked ones when the list excludes them. Otherwise they
			// are the picked ones, and the remaining stacks are unpicked.
			var unpickedImages = argPickedImages.IsEverythingPicked() ? 0
				: unpickedFilesSet.ExcludeMarkedItems ? unpickedFilesSet.MarkedItems.Count
				: totalStacks - unpickedFilesSet.MarkedItems.Count;

			// For example, 3 unpicked of 8 stacks gives 37.5, which Math.Round's default to-even
			// rounding turns into 38.
			var unpickedPercentage = (int)Math.Round(unpickedImages / (double)totalStacks * 100);

			UserAnalyticsMonitor.TrackFeature(ALLATO.Framework.UserAnalytics.UserAnalytics.GeneratePath("Document|Import", "Picking|User Interactions"),
				m_userInteractions);
			UserAnalyticsMonitor.TrackFeature(ALLATO.Framework.UserAnalytics.UserAnalytics.GeneratePath("Document|Import", "Picking|Picked Count"),
				pickedImages);
			UserAnalyticsMonitor.TrackFeature(ALLATO.Framework.UserAnalytics.UserAnalytics.GeneratePath("Document|Import", "Picking|Unpicked Count"),
				unpickedImages);
			UserAnalyticsMonitor.TrackFeature(ALLATO.Framework.UserAnalytics.UserAnalytics.GeneratePath("Document|Import", "Picking|Unpicked Percent"),
				unpickedPercentage);
		}

	}
}
