/*
 * Batches change notifications for children of one directory and, when executed, delivers each in
 * queue order through three stages: the child's own item-changed event, the owning directory's
 * content-changed event, and the file system's item-change report. Invalid entries are logged and
 * skipped, and an exception in one stage is logged without stopping the later stages or the
 * remaining entries.
 */
namespace ALLATO.FileSystem.Core {
    using System;
    using System.Collections.Generic;
    using ALLATO.Framework.UserAnalytics;

    internal class DirectoryNotificationTask : NotificationTask
    {
        private readonly CoreFileSystemDirectory m_owner;
        private readonly Queue<KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>> m_childrenNotificationsQueue;
        private readonly int m_startingNotificationsCount;
        
        /// <summary>
        /// The enumerable is copied into the queue here, so later changes to the source do not
        /// affect this task, and the count is fixed before anything is dequeued.
        /// </summary>
        public DirectoryNotificationTask(CoreFileSystemDirectory argOwner, IEnumerable<KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>> argChildNotifications)
        {
            m_owner = argOwner;
            m_childrenNotificationsQueue = new Queue<KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>>(argChildNotifications);
            m_startingNotificationsCount = m_childrenNotificationsQueue.Count;
        }

        public DirectoryNotificationTask(CoreFileSystemDirectory argOwner, CoreFileSystemItemBase argChild, StateChangedEventArgs argS)
        {
            m_owner = argOwner;
            m_childrenNotificationsQueue = new Queue<KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>>(1);
            
            m_childrenNotificationsQueue.Enqueue(new KeyValuePair<CoreFileSystemItemBase, StateChangedEventArgs>(argChild, argS));
            m_startingNotificationsCount = 1;
        }

        /// <summary>
        /// Reports the count captured at construction, which stays the same after Execute has
        /// drained the queue.
        /// </summary>
        public override int NotificationsCount { get { return m_startingNotificationsCount; } }

        public override CoreFileSystemDirectory NotificationsScope { get { return m_owner; } }

        public override ICoreFileSystem Owner { get { return m_owner.FileSystem; } }

        /// <summary>
        /// Dequeues as it goes, so a second call finds an empty queue and raises nothing.
        /// </summary>
        public override void Execute()
        {
            while (m_childrenNotificationsQueue.Count > 0)
            {
                var currNotification = m_childrenNotificationsQueue.Dequeue();
                if (currNotification.Key == null)
                {
                    FileSystemLog.LogLineAndDebugFail("ERROR : Invalid notification (null item) in {0}", m_owner.ParsingPath);
                    continue;
                }

                // An entry whose item no longer has this directory as parent is dropped, so events
                // are raised only for items that are children of the owner at execution time.
                if (currNotification.Key.Parent != m_owner)
                {
                    FileSystemLog.LogLineAndDebugFail("ERROR : Invalid notification (parent mismatch) in {0} - affected {1}", m_owner.ParsingPath, currNotification.Key.ParsingPath);
                    continue;
                }

                if (currNotification.Value == null)
                {
                    FileSystemLog.LogLineAndDebugFail("ERROR : Invalid notification (arguments missing) in {0} - affected {1}", m_owner.ParsingPath, currNotification.Key.ParsingPath);
                    continue;
                }

                try
                {
                    // Directories and files expose their item-changed raising through different
                    // methods; any other item type is logged and skipped, and the continue also
                    // skips the two stages below.
                    if (currNotification.Key is CoreFileSystemDirectory)
                    {
                        ((CoreFileSystemDirectory)currNotification.Key).FireItemChanged(currNotification.Value);
                    }
                    else if (currNotification.Key is CoreFileSystemFile)
                    {
                        ((CoreFileSystemFile)currNotification.Key).InternalUseOnlyExposedFireItemChanged(currNotification.Value);
                    }
                    else
                    {
                        FileSystemLog.LogLineAndDebugFail("ERROR : Unknown item type ({2})  in {0} - affected {1}", m_owner.ParsingPath, currNotification.Key.ParsingPath, currNotification.Key.GetType().Name);
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the item's own event are only logged, unlike the two later
                    // stages, which also report to UserAnalyticsMonitor; execution falls through
                    // to the content-changed stage.
                    FileSystemLog.LogLineAndDebugFail("ERROR : Exception while raising directory notification event ({2}) {0} - {1}", ex, ex.Message, currNotification.Value.Operation);
                }
                try
                {
                    // Raised only after the item's own event, so the directory's content-changed
                    // listeners run after the item's own handlers.
                    m_owner.InternalRaiseContentChanged(currNotification.Key, currNotification.Value);
                }
                catch (Exception ex)
                {
                    UserAnalyticsMonitor.TrackException(false, ex, "File System : Raising contents changed event : {0}", currNotification.Value.Operation);
                    FileSystemLog.LogLineAndDebugFail("ERROR : Exception while raising directory contents changed notification event ({2}) {0} - {1}", ex, ex.Message, currNotification.Value.Operation);
                }
                try
                {
                    // Last stage: the whole file system is told of the change, after the directory
                    // listeners.
                    m_owner.FileSystem.InternalUseOnlyReportItemChange(currNotification.Key, currNotification.Value);
                }
                catch (Exception ex)
                {
                    UserAnalyticsMonitor.TrackException(false, ex, "File System : Raising file system item changed event : {0}", currNotification.Value.Operation);
                    FileSystemLog.LogLineAndDebugFail("ERROR : Exception while raising file system notification event ({2}) {0} - {1}", ex, ex.Message, currNotification.Value.Operation);
                }                
            }
        }
    }
}
