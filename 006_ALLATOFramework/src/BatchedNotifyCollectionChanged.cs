/*
 * Wraps collection-change event arguments from one sender so that queued events with the same
 * action fold into one task and one callback call. When AddToBatch returns true, the runner drops
 * the incoming task, whose entry now sits at the end of this task's list. RunBatch later passes
 * the whole list, keyed by the first entry's action.
 */
using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ALLATO.Framework;

public class BatchedNotifyCollectionChanged : BatchableTaskBase
{
  private readonly object m_sender;
  protected readonly BatchedNotifyChangedEventHandler m_runCallback;

  public delegate void BatchedNotifyChangedEventHandler(NotifyCollectionChangedAction argAction, object argSender,
                                                        IEnumerable<NotifyCollectionChangedEventArgs>
                                                          argBatchedNotifyCollectionChangedEventArgs);

  [NotNull]
  protected readonly LinkedList<NotifyCollectionChangedEventArgs> m_eventArgsList =
    new LinkedList<NotifyCollectionChangedEventArgs>();

  public BatchedNotifyCollectionChanged(object argSender,
                                        NotifyCollectionChangedEventArgs argE,
                                        BatchedNotifyChangedEventHandler argRunCallback)
  {
    m_sender = argSender;
    // A null argument leaves the list empty, so this task never merges and RunBatch does nothing.
    if (argE != null)
      m_eventArgsList.AddLast(argE);

    m_runCallback = argRunCallback;
  }

  public override bool AddToBatch(BatchableTaskBase argTask)
  {
    if (argTask is not BatchedNotifyCollectionChanged otherTask)
      return false;

    // A task built with null args has no entries and does not merge.
    if (otherTask.m_eventArgsList.Last == null || m_eventArgsList.Last == null)
      return false;

    if (otherTask.m_eventArgsList.Last.Value.Action != m_eventArgsList.Last.Value.Action)
      return false;

    // This is a reference comparison, so both tasks must carry the very same sender object.
    if (otherTask.m_sender != m_sender)
      return false;

    foreach (NotifyCollectionChangedEventArgs eventArgs in otherTask.m_eventArgsList)
    {
      NotifyCollectionChangedEventArgs lastThisArg = m_eventArgsList.Last.Value;
      // The first entry whose action matches this list's last one is appended, and the merge
      // reports success. After the checks above, a task made by the constructor always matches on
      // its single entry.
      if (eventArgs.Action == lastThisArg.Action)
      {
        m_eventArgsList.AddLast(eventArgs);
        return true;
      }
    }

    return false;
  }

  public override void RunBatch()
  {
    if (m_runCallback == null)
      return;

    var firstArg = m_eventArgsList.First;
    if (firstArg == null)
      return;

    var first = firstArg.Value;
    if (first == null)
      return;
    m_runCallback.Invoke(first.Action, m_sender, m_eventArgsList);
  }
}
