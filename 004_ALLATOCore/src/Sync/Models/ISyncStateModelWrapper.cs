using System;

namespace ALLATO.Core.Sync.Models
{
	/// <summary>
	/// Sync quota figures in GB and as counts, plus sync progress and error state.
	/// </summary>
	public interface ISyncStateModelWrapper
	{
		event EventHandler<SyncInfo.EventArgs> SyncInfoStateChanged;

		double GetQuotaLimitInGb();

		double GetQuotaUsedInGb();

		double GetProxiesInGb();

		double GetRawsInGb();

		double GetFocusMasksInGb();

		long GetProxiesCount();

		long GetRawsCount();

		long GetFocusMasksCount();

		bool GetIsSyncing();

		/// <summary>
		/// Processed and total event counts are per collection UUID and together give progress, for
		/// example 40 of 200 is 20%.
		/// </summary>
		long GetProcessedEventsForCollection(string argCollectionUUID);

		long GetAllEventsForCollection(string argCollectionUUID);

		SyncInfo.State GetState();

		/// <summary>
		/// Access to get the last identity for the last queued state event that needs a confirmation from the user presenter.
		/// </summary>
		long GetEventStateIdentifier();

		/// <summary>
		/// Will forcibly ignore an error (typically a QuotaError). When using this, sync will attempt to start again.
		/// Make sure to tell the used about consequences of performing this action.
		/// </summary>
		/// <remarks>
		/// A QuotaError will request to download an extra asset and compare assets before the next upload happens.
		/// This is the safe way to let the user know that the count in the plan may not be up-to-date on the client
		/// (only possibly outside the plan by a small marginal). A calcualtion on the server will take place, and
		/// then the user will either be told that they did not exceed the asset count (but the GB limit was too
		/// small), and then in that case the user is allowed to ignore the errors and not forever remove all of their
		/// content.
		/// </remarks>
		/// <remarks>
		/// You should test that the event with this identifier is valid before starting.
		/// </remarks>
		void IgnoreErrorWithEventStateIdentifier(SyncInfo.State argError, long argEventStateIdentifier);

		/// <summary>
		/// Not to be confused with a 'Refresh' of an assets or collection preview. State/InfoModel will get
		/// a new state per the usual design pattern for models, but no assets will be refreshed right away
		/// (not previews or events).
		/// </summary>
		void ReloadStateWithEventStateIdentifier(SyncInfo.State argError, long argEventStateIdentifier);

		/// <summary>
		/// Opens the upgrade page.
		/// </summary>
		void OpenUpgradeUrl();
	}
}
