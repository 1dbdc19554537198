using ImgCore;

namespace ALLATO.ImageCoreWrapper;

/// <summary>
/// An engine call gave back an error result. The message names the call, the caller and the
/// result so a log line tells where the engine refused.
/// </summary>
public class IcException : Exception
{
    public IcException(string argOperation, IC_Result argResult, string argMessage)
        : base($"{argOperation} returned {argResult}: {argMessage}")
    {
        Operation = argOperation;
        Result = argResult;
    }

    public string Operation { get; }

    public IC_Result Result { get; }

    /// <summary>
    /// Does nothing when the result is OK and throws for any other result.
    /// </summary>
    public static void ThrowOnError(IC_Result argResult, string argOperation, string argCaller = null)
    {
        if (argResult == IC_Result.resOK)
            return;

        throw new IcException(argOperation, argResult, argCaller == null ? "failed" : $"failed in {argCaller}");
    }
}
