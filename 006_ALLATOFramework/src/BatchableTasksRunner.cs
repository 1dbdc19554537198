using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace ALLATO.Framework;

public class BatchableTasksRunner : IDisposable
{
  [NotNull]
  private readonly Thread m_thread;
  public bool StartHasBeenCalled { get; private set; }

  [NotNull]
  private readonly BlockingCollection<BatchableTaskBase> m_queue = new BlockingCollection<BatchableTaskBase>();

  public BatchableTasksRunner(string argThreadName)
  {
    // Background thread, so a runner that is never disposed does not keep the process alive.
    m_thread = new Thread(BatchAndRun) {IsBackground = true, Name = argThreadName};
  }

  public void Start()
  {
    try
    {
      StartHasBeenCalled = true;

      // After Dispose the thread is not started; a second Start call throws and is only logged.
      if (!m_queue.IsAddingCompleted)
        m_thread.Start();
    }
    catch (Exception e)
    {
      Log.LogException(Log.TraceLevel.Info, Log.TraceTag.Application, e, "Warning: Can't start BatchableTasksRunner - it is probably already disposed");
    }
  }

  protected long PendingTasks => m_queue.Count;

  protected void BatchAndRun()
  {
    // Blocks until a task arrives and ends once adding is completed and the queue is drained.
    foreach (BatchableTaskBase task in m_queue.GetConsumingEnumerable())
    {
      bool tasksRanUntilCompletion = true;
      // batch list of tasks to run together in one call
      List<BatchableTaskBase> batchedTasks = new List<BatchableTaskBase>();

      // keep track of the start time
      DateTime startTime = DateTime.UtcNow;

      // local enqueue/dequeue variables
      BatchableTaskBase lastTask = task;

      // merge tasks until the queue is empty or the timeout expires
      do
      {
        BatchableTaskBase nextTask;
        // Zero timeout: merging only takes what is already queued, it never waits for more.
        if (!m_queue.TryTake(out nextTask, 0))
        {
          // the queue is empty for now
          tasksRanUntilCompletion = false;
          break;
        }

        // Only adjacent tasks merge; a task that refuses starts a new run, so queue order is kept.
        if (lastTask.AddToBatch(nextTask))
          // this task was batched together with the last one, so do nothing 
          continue;

        // otherwise keep the last task and go on with the next one
        batchedTasks.Add(lastTask);
        lastTask = nextTask;
      }
      while (DateTime.UtcNow - startTime <= TimeSpan.FromSeconds(1));

      // The last task has not been added inside the loop, whether it ended by break or timeout.
      batchedTasks.Add(lastTask);

      // run the tasks in one batch
      RunBatchedTasks(batchedTasks);
      // Pausing after draining lets new tasks pile up so the next pass can merge them.
      if (!tasksRanUntilCompletion)
        Thread.Sleep(500);
    }
  }

  public void AddTask(BatchableTaskBase argTask)
  {
    try
    {
      // Adding after CompleteAdding would throw; the race between check and Add is absorbed by the
      // catch.
      if (!m_queue.IsAddingCompleted)
        m_queue.Add(argTask);
    }
    catch
    {

    }
  }

  protected virtual void RunBatchedTasks([NotNull] IEnumerable<BatchableTaskBase> argBatchedTasks)
  {
    foreach (BatchableTaskBase task in argBatchedTasks)
    {
      task?.RunBatch();
    }
  }

  public virtual void Dispose()
  {
    // Lets the consumer finish queued tasks and exit; the thread is not joined.
    m_queue.CompleteAdding();
  }
}
