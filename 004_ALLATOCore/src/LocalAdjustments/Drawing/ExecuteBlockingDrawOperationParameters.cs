/*
 * Immutable pair of a message and a minimum wait in milliseconds, handed together with an action
 * to the blocking-draw executor delegate.
 */
namespace ALLATO.Core.LocalAdjustments.Drawing;

public sealed class ExecuteBlockingDrawOperationParameters
{
    public ExecuteBlockingDrawOperationParameters(string argMessage, int argWaitBeforeBlockingMinimumMilliseconds)
    {
        Message = argMessage;
        WaitBeforeBlockingMinimumMilliseconds = argWaitBeforeBlockingMinimumMilliseconds;
    }

    public string Message { get; }
    public int WaitBeforeBlockingMinimumMilliseconds { get; }
}
