using ALLATO.Core.Sync.Models;

namespace ALLATO.Core.Sync
{
    /// <summary>
    /// The sync state of a document as its sync manager reports it: the sync state model and the
    /// application-wide app state.
    /// </summary>
    public sealed class SyncCoreState
    {
        public SyncCoreState(ISyncStateModelWrapper argStateModel, ISyncAppStateWrapper argAppState)
        {
            StateModel = argStateModel;
            AppState = argAppState;
        }

        public ISyncStateModelWrapper StateModel { get; }

        public ISyncAppStateWrapper AppState { get; }
    }
}
