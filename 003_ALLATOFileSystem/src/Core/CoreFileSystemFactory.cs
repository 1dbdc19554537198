/*
 * Builds a CoreFileSystem on top of a shell file system that reports changes to the given window
 * through the given message, and throws if no root directory can be obtained.
 */
using System;
using ALLATO.FileSystem.ShellWrappers;

namespace ALLATO.FileSystem.Core;

internal static class CoreFileSystemFactory
{
    public static CoreFileSystem CreateShellBased(IntPtr windowForNotifications, uint notificationMessage)
    {
        var shellFileSystem = new ShellFileSystem(windowForNotifications, notificationMessage);
        var rootDirectory = shellFileSystem.GetRootDirectory();
        if (rootDirectory == null)
        {
            throw new Exception("Unable to initialize file system");
        }

        return new CoreFileSystem(shellFileSystem, rootDirectory);
    }
}
