/*
 * Creates a sync core through reflection and checks that, with no sign-in, its collection list
 * model fails its first load with one state change and no items, and that the app state reports no
 * quota notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ALLATO.Core.Sync;
using ALLATO.Core.Sync.Models;
using Xunit;

namespace ALLATO.Tests.Core
{
    public class CloudSyncTests
    {
        [Fact]
        public void SyncNeverSignsInSoCloudCollectionsDoNotLoad()
        {
            MethodInfo create = typeof(SyncCore).GetMethod(nameof(SyncCore.SyncCoreCreate));
            // Every string parameter gets "x" and every other gets null, which Invoke turns into
            // the default for value types; the first argument is then set to IntPtr.Zero.
            var arguments = create.GetParameters().Select(p => p.ParameterType == typeof(string) ? "x" : null).ToArray<object>();
            arguments[0] = IntPtr.Zero;
            var core = (IntPtr)create.Invoke(null, arguments);
            Assert.NotEqual(IntPtr.Zero, core);
            Assert.False(SyncCore.SyncCoreIsApplyingSyncChange(core));

            var events = new List<CollectionListModelEvent>();
            using (var collections = new CollectionListModelCs(SyncCore.SyncCoreGetSyncManager(core)))
            {
                collections.CollectionListModelChanged += (s, e) => events.Add(e.arg);
                Assert.Equal(CollectionListModelState.initial, collections.State);
                collections.LoadMoreItems();
                Assert.Equal(CollectionListModelState.error, collections.State);
                // Only one event is expected for the move from initial to error.
                Assert.Equal(new[] { CollectionListModelEvent.stateDidChange }, events.ToArray());
                Assert.Equal(0UL, collections.ItemsCount);
                Assert.Null(collections.UuidAtIndex(0));
            }

            using (var appState = new SyncAppStateWrapper(SyncCore.SyncCoreGetAppState()))
            {
                Assert.False(((ISyncAppStateWrapper)appState).GetQuotaErrorWasNotified());
            }

            SyncCore.SyncCoreDelete(core);
        }
    }
}
