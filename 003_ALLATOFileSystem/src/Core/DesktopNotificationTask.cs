/*
 * Wraps one change notification for the desktop special directory so it can be queued with other
 * notification tasks; running it raises the desktop's own item-changed event with the stored
 * arguments.
 */
namespace ALLATO.FileSystem.Core {
    internal class DesktopNotificationTask : NotificationTask
    {
        private readonly StateChangedEventArgs m_notificationArgs;
        private readonly CoreFileSystemSpecialDirectoryDesktop m_owner;

        public DesktopNotificationTask(CoreFileSystemSpecialDirectoryDesktop argOwner, StateChangedEventArgs argS)
        {
            m_owner = argOwner;
            m_notificationArgs = argS;
        }

        public override int NotificationsCount { get { return 1; } }

        /// <summary>
        /// No directory scope is reported for this task.
        /// </summary>
        public override CoreFileSystemDirectory NotificationsScope { get { return null; } }

        public override ICoreFileSystem Owner { get { return m_owner.FileSystem; } }

        public override void Execute()
        {
            m_owner.FireItemChanged(m_notificationArgs);
        }
    }
}
