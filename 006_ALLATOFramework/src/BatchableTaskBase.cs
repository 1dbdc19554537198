using System.Threading;
namespace ALLATO.Framework;

public abstract class BatchableTaskBase
{
  // static counter that gives each task a creation time
  // useful when batching tasks so we can know which ones were enqueued at around the same time
  private static long s_time;
  public readonly long CreationTime;

  /// <summary>
  /// Interlocked keeps creation stamps unique and increasing across threads; the value counts
  /// creations, it is not a clock time.
  /// </summary>
  public BatchableTaskBase() { CreationTime = Interlocked.Increment(ref s_time); }

  /// <summary>
  /// try to add the task to the batch
  /// </summary>
  /// <param name="task">task to add</param>
  /// <returns>
  /// true if the task was merged into the batch
  /// false if it was not accepted
  /// </returns>
  public abstract bool AddToBatch(BatchableTaskBase task);

  /// <summary>
  /// Called once per batch on the runner thread, after any merges into this task.
  /// </summary>
  public abstract void RunBatch();
}
