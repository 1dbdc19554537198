using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Sync;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Core.Sync.Models;
using Xunit;

namespace ALLATO.Tests.Document;

/// <summary>
/// A session's cloud sync: the host gives no sync manager while the user isn't eligible; once the host
/// reports that the sync eligibility check passed, the document has the host make its sync manager (here over the sync engine's stand-in, which never
/// signs in), and the document's sync state relay hands on the manager's states.
/// </summary>
public class DocumentCloudSyncTests : DocumentHost
{
    private sealed class Manager : ISyncCoreDocumentManager, IDisposable
    {
        private readonly SyncAppStateWrapper m_appState = new SyncAppStateWrapper(SyncCore.SyncCoreGetAppState());
        public ISyncCollectionListModelWrapper CollectionListModelWrapper => null;
        public ISyncStateModelWrapper StateModelWrapper => null;
        public ISyncAppStateWrapper AppStateWrapper => m_appState;
        public ISyncCollectionConverter SyncCollectionConverter => null;
        public ISyncCoreDocumentInstance SyncCoreDocumentInstance => null;
        public Action RemoveRawsFromCloud => () => { };
        public Action ShowEventLog { get; } = () => { };
        public void Dispose() => m_appState.Dispose();
    }

    [Fact]
    public void SyncStartsOnlyAfterTheEligibilityCheckAndItsStatesReachTheRelay()
    {
        // The host makes a manager only for a user who passed the eligibility check (never, with the
        // engine's stand-in, which never signs in: the test says when).
        bool eligible = false;
        var managers = new List<Manager>();
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session,
            d => { if (!eligible) return null; var manager = new Manager(); managers.Add(manager); return manager; });
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var states = new List<SyncCoreState>();
            document.SyncCoreStateProvider.Initialized += states.Add;
            Assert.Null(document.SyncCoreDocumentManager);
            Assert.Null(document.SyncCoreStateProvider.SyncCoreState);

            eligible = true;
            document.MessageBus.Post(new SyncEligibilityCheckPassedMessage());
            document.MessageBus.Post(new SyncEligibilityCheckPassedMessage());

            Manager made = Assert.Single(managers);
            Assert.Same(made, document.SyncCoreDocumentManager);
            SyncCoreState state = Assert.Single(states);
            Assert.Same(state, document.SyncCoreStateProvider.SyncCoreState);
            Assert.Same(made.AppStateWrapper, state.AppState);
            Assert.Same(made.ShowEventLog, document.SyncCoreStateProvider.ShowEventLog);
            Assert.False(state.AppState.GetQuotaErrorWasNotified());
        }
        finally
        {
            document.Dispose();
            managers.ForEach(m => m.Dispose());
        }
    }
}
