/*
 * Contract for queued notification work: notification count, optional directory scope, owning file
 * system, and the Execute step.
 */
namespace ALLATO.FileSystem.Core
{
    internal abstract class NotificationTask
    {
        public abstract int NotificationsCount { get; }
        
        public abstract CoreFileSystemDirectory NotificationsScope { get; }

        public abstract ICoreFileSystem Owner { get; }

        public abstract void Execute();
    }
}
