/*
 * Runs RegistryManager against the current-user registry through a real RegistryService. A disable
 * flag that is written must read back as set. The Explorer context-menu toggle must report success
 * and then read back as off, then as on.
 */
using ALLATO.Framework;
using ALLATO.Framework.NativeInterop;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class RegistryManagerTests
    {
        [Fact]
        public void SettingsAreWrittenAndReadBackThroughTheRegistry()
        {
            var registry = new RegistryService();
            var manager = new RegistryManager(registry);
            try
            {
                manager.DisableDellBackupAndRecoveryCheck();
                Assert.True(manager.IsDellBackupAndRecoveryCheckDisabled);

                // Switching it off and then on leaves the context menu enabled when the test ends.
                Assert.True(manager.TryToggleExplorerContextMenu(false));
                Assert.False(manager.IsExplorerContextMenuEnabled());
                Assert.True(manager.TryToggleExplorerContextMenu(true));
                Assert.True(manager.IsExplorerContextMenuEnabled());
            }
            finally
            {
                // Only the flag value is removed afterwards; the context-menu setting stays in its
                // final enabled state.
                registry.TryDeleteValue(RegistryRoot.CurrentUser, @"Software\BriviVel\BriviVel", "DisableDellBackupAndRecoveryCheck");
            }
        }
    }
}
