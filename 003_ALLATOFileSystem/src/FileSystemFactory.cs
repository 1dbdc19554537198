/*
 * Builds IFileSystem instances on a shell-based core file system, either posting notifications to
 * the given window and message or, with a zero handle and message 0, posting none.
 */
using System;
using ALLATO.FileSystem.Core;

namespace ALLATO.FileSystem;

public static class FileSystemFactory
{
	public static IFileSystem Create(IntPtr windowForNotifications, uint notificationMessage)
	{
		if (windowForNotifications == IntPtr.Zero)
		{
			FileSystemLog.LogLineAndDebugFail("ERROR: Invalid notification handle given. Notifications wont' work.");
		}
		return FileSystem.CreateWithLockManagerAsSingleton(CoreFileSystemFactory.CreateShellBased(windowForNotifications, notificationMessage));
	}

	public static IFileSystem CreateWithoutNotifications()
	{
		return FileSystem.CreateWithLockManagerAsSingleton(CoreFileSystemFactory.CreateShellBased(IntPtr.Zero, 0));
	}

	/// <summary>
	/// Unlike the public variants, this uses the given locking manager instead of the singleton
	/// one.
	/// </summary>
	internal static IFileSystem CreateWithoutNotifications(LockingManager argLockingManager)
	{
		return FileSystem.Create(CoreFileSystemFactory.CreateShellBased(IntPtr.Zero, 0), argLockingManager);
	}
}
