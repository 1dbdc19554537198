/*
 * Contracts for cloud sync: a disposable view model exposing quota, tooltip, state image and a
 * change event, and a manager that returns per-document sync objects by identifier.
 */
using System;
using System.Windows.Media;

namespace ALLATO.Core.Sync.Interfaces
{
    public interface ICloudSyncInfoViewModel : IDisposable
    {
        event EventHandler? CloudSyncInfoViewModelChanged;

        long QuotaPercentage { get; }

        string SyncInfoTooltip { get; }

        ImageSource SyncState { get; }
    }

    public interface ISyncCoreManager : IDisposable
    {
        /// <summary>
        /// Either lookup may return null for a given document identifier.
        /// </summary>
        ISyncCoreDocumentInstance? GetSyncDocumentInstance( Guid argUUID );

        ICloudSyncInfoViewModel? GetCloudSyncViewModelForDocument( Guid argUUID );
    }
}
