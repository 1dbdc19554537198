// Stand-in for the shell's change notifications (SHChangeNotifyRegister and the
// SHChangeNotification_Lock of its messages): a FileSystemWatcher on each registered folder
// turns file system changes into SHCNE events and posts them, with the two items' id lists, as
// the registered message to the registered window. One change seen by several registrations of
// the same window and message is posted once.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ALLATO.FileSystem.ShellWrappers;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;

namespace ShellStandIn
{
	internal static class ChangeNotifications
	{
		private sealed class Registration
		{
			public IntPtr Window;
			public uint Message;
			public SHCNE Events;
			public FileSystemWatcher Watcher;
		}

		private sealed class Change
		{
			public SHCNE Event;
			public IntPtr Pidls;
		}

		private static readonly ConcurrentDictionary<uint, Registration> s_registrations = new ConcurrentDictionary<uint, Registration>();
		private static readonly ConcurrentDictionary<IntPtr, Change> s_changes = new ConcurrentDictionary<IntPtr, Change>();
		private static readonly Dictionary<(IntPtr, uint), (string, DateTime)> s_lastPosted = new Dictionary<(IntPtr, uint), (string, DateTime)>();
		private static int s_nextId;

		public static uint Register(IntPtr window, SHCNE events, uint message, string[] ids, bool recursive)
		{
			if (window == IntPtr.Zero)
				return 0;

			var registration = new Registration { Window = window, Message = message, Events = events };
			string path = IdList.ToPath(ids);
			if (path != null && Directory.Exists(path))
			{
				var watcher = new FileSystemWatcher(path)
				{
					IncludeSubdirectories = recursive,
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite |
								   NotifyFilters.Size | NotifyFilters.Attributes
				};
				watcher.Created += (s, e) => Post(registration, Directory.Exists(e.FullPath) ? SHCNE.SHCNE_MKDIR : SHCNE.SHCNE_CREATE, e.FullPath, null);
				watcher.Deleted += (s, e) => Post(registration, SHCNE.SHCNE_DELETE, e.FullPath, null);
				watcher.Changed += (s, e) => Post(registration, Directory.Exists(e.FullPath) ? SHCNE.SHCNE_UPDATEDIR : SHCNE.SHCNE_UPDATEITEM, e.FullPath, null);
				watcher.Renamed += (s, e) => Post(registration, Directory.Exists(e.FullPath) ? SHCNE.SHCNE_RENAMEFOLDER : SHCNE.SHCNE_RENAMEITEM, e.OldFullPath, e.FullPath);
				watcher.EnableRaisingEvents = true;
				registration.Watcher = watcher;
			}

			uint id = (uint)Interlocked.Increment(ref s_nextId);
			s_registrations[id] = registration;
			return id;
		}

		public static bool Deregister(uint id)
		{
			if (!s_registrations.TryRemove(id, out Registration registration))
				return false;

			registration.Watcher?.Dispose();
			return true;
		}

		public static IntPtr Lock(IntPtr hChange, out IntPtr pidls, out SHCNE eventId)
		{
			pidls = IntPtr.Zero;
			eventId = 0;
			if (!s_changes.TryGetValue(hChange, out Change change))
				return IntPtr.Zero;

			pidls = change.Pidls;
			eventId = change.Event;
			return hChange;
		}

		private static void Post(Registration registration, SHCNE eventId, string path1, string path2)
		{
			if ((registration.Events & eventId) == 0 || !s_registrations.Values.Contains(registration))
				return;

			string key = $"{eventId}|{path1}|{path2}";
			lock (s_lastPosted)
			{
				var target = (registration.Window, registration.Message);
				if (s_lastPosted.TryGetValue(target, out var last) && last.Item1 == key && (DateTime.UtcNow - last.Item2).TotalMilliseconds < 200)
					return;
				s_lastPosted[target] = (key, DateTime.UtcNow);
			}

			IntPtr pidls = Marshal.AllocCoTaskMem(2 * IntPtr.Size);
			Marshal.WriteIntPtr(pidls, IdList.Write(IdList.FromPath(path1)));
			Marshal.WriteIntPtr(pidls, IntPtr.Size, path2 == null ? IntPtr.Zero : IdList.Write(IdList.FromPath(path2)));
			s_changes[pidls] = new Change { Event = eventId, Pidls = pidls };

			// The shell's own message carries a non-zero lParam: the event id, or with new
			// delivery the process id that SHChangeNotification_Lock takes along with the wParam
			// handle. This stub posts zero there, and Lock finds the change by the wParam pointer
			// alone.
			bool posted = ComCtl32Dll.PostMessage(registration.Window, registration.Message, pidls, IntPtr.Zero, () => Free(pidls));
			if (!posted)
				Free(pidls);
		}

		private static void Free(IntPtr pidls)
		{
			if (!s_changes.TryRemove(pidls, out _))
				return;

			Marshal.FreeCoTaskMem(Marshal.ReadIntPtr(pidls));
			Marshal.FreeCoTaskMem(Marshal.ReadIntPtr(pidls, IntPtr.Size));
			Marshal.FreeCoTaskMem(pidls);
		}
	}
}
