// Stand-in for the Windows API Code Pack's PowerManager (not served as a package here): on Windows it
// asks the system to stay awake while an import runs. Here it only keeps the state it was handed.
namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
    [System.Flags]
    public enum ExecutionStates : uint
    {
        None = 0,
        SystemRequired = 0x1,
        DisplayRequired = 0x2,
        AwayModeRequired = 0x40,
        Continuous = 0x80000000
    }

    public static class PowerManager
    {
        /// <summary>The state last asked for; Continuous alone means the system may sleep again.</summary>
        public static ExecutionStates ThreadExecutionState { get; private set; }

        public static void SetThreadExecutionState(ExecutionStates executionStateOptions)
        {
            ThreadExecutionState = executionStateOptions;
        }
    }
}
