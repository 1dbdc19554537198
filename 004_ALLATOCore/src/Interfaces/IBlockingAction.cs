/*
 * Runs a non-null action as a blocking action, with an optional completion callback and a wait of
 * argWaitMilliSeconds, 500 by default. It reports progress with optional detail text and exposes
 * whether a cancel is pending.
 */
using System;
using System.ComponentModel;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Interfaces;

public interface IBlockingAction
{
    bool CancelPending { get; }

    void ExecuteBlockingAction([NotNull] Action argAction,
        Action<object, RunWorkerCompletedEventArgs> argActionOnWorkerCompleted = null,
        uint argWaitMilliSeconds = 500);

    void ReportProgress(int argProgress, string argTextDetail = "");
}
