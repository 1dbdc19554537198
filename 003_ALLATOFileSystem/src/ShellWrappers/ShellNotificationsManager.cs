using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;

namespace ALLATO.FileSystem.ShellWrappers
{
	/// <summary>
	/// Registers directories with the shell's change notifications (SHChangeNotifyRegister) and
	/// receives them as the given message on the given window, which it subclasses. Each message
	/// goes to every registration whose events and scope it matches.
	/// </summary>
	internal sealed class ShellNotificationsManager : IDisposable
	{
		/// <summary>
		/// DirectOnly: changes of the directory itself. ImmediateOnly: of the directory and its
		/// direct children. FullyRecursive: of anything below it.
		/// </summary>
		internal enum RecursiveMode
		{
			DirectOnly,
			ImmediateOnly,
			FullyRecursive
		}

		private sealed class Registration
		{
			public uint ShellId;
			public Pidl Directory;
			public SHCNE Filters;
			public RecursiveMode Mode;
			public ShellFileSystem.NotificationsCallbackHandler Callback;
		}

		private static readonly UIntPtr SubclassId = new UIntPtr(0x5348434E);

		private readonly IntPtr m_hwnd;
		private readonly uint m_message;
		private readonly ComCtl32Dll.SUBCLASSPROC m_subclassProc;
		private readonly object m_lock = new object();
		private readonly List<Registration> m_registrations = new List<Registration>();
		private bool m_subclassed;
		private bool m_paused;
		private bool m_disposed;

		internal ShellNotificationsManager(IntPtr hwnd, uint message)
		{
			m_hwnd = hwnd;
			m_message = message;
			// Kept in a field so the delegate lives as long as the subclass.
			m_subclassProc = WindowProc;
			m_subclassed = ComCtl32Dll.SetWindowSubclass(m_hwnd, m_subclassProc, SubclassId, UIntPtr.Zero);
			if (!m_subclassed)
				FileSystemLog.LogLineAndDebugFail("ERROR: Unable to subclass the notifications window.");
		}

		/// <summary>
		/// Messages that arrive while paused are dropped.
		/// </summary>
		public void PauseAll()
		{
			lock (m_lock)
				m_paused = true;
		}

		public void ResumeAll()
		{
			lock (m_lock)
				m_paused = false;
		}

		/// <summary>
		/// Returns the registration token, or null when the shell refused it.
		/// </summary>
		internal object RegisterShellNotifications(ShellDirectory item, SHCNE filters, RecursiveMode recursiveMode,
			ShellFileSystem.NotificationsCallbackHandler callback)
		{
			if (item == null || !item.IsValid || callback == null || !m_subclassed)
				return null;

			Pidl directory = item.Pidl.Clone();
			if (directory == null)
				return null;

			IntPtr pidl = directory.Handle;
			if (pidl == IntPtr.Zero)
				return null;

			try
			{
				var entry = new Shell32Dll.SHChangeNotifyEntry
				{
					pidl = pidl,
					fRecursive = recursiveMode == RecursiveMode.FullyRecursive
				};

				uint id = Shell32Dll.SHChangeNotifyRegister(m_hwnd,
					SHCNRF.INTERRUPTLEVEL | SHCNRF.SHELLLEVEL | SHCNRF.NEWDELIVERY,
					filters, m_message, 1, ref entry);
				if (id == 0)
				{
					directory.Dispose();
					return null;
				}

				var registration = new Registration
				{
					ShellId = id,
					Directory = directory,
					Filters = filters,
					Mode = recursiveMode,
					Callback = callback
				};

				lock (m_lock)
					m_registrations.Add(registration);

				return registration;
			}
			finally
			{
				directory.DangerousRelease();
			}
		}

		internal bool UnregisterShellNotifications(object registrationID)
		{
			var registration = registrationID as Registration;
			if (registration == null)
				return false;

			lock (m_lock)
			{
				if (!m_registrations.Remove(registration))
					return false;
			}

			bool result = Shell32Dll.SHChangeNotifyDeregister(registration.ShellId);
			registration.Directory.Dispose();
			return result;
		}

		private IntPtr WindowProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam, UIntPtr uIdSubclass, UIntPtr dwRefData)
		{
			if (uMsg != m_message)
				return ComCtl32Dll.DefSubclassProc(hWnd, uMsg, wParam, lParam);

			try
			{
				OnNotificationMessage(wParam, lParam);
			}
			catch (Exception ex)
			{
				FileSystemLog.LogLine("ERROR: Processing shell notification failed : {0}", ex);
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// With new delivery wParam is the change handle and lParam the sending process; the lock
		/// gives the event and its two item ids, copied before the unlock.
		/// </summary>
		private void OnNotificationMessage(IntPtr wParam, IntPtr lParam)
		{
			DateTime received = DateTime.Now;

			IntPtr hLock = Shell32Dll.SHChangeNotification_Lock(wParam, (uint)lParam.ToInt64(), out IntPtr pidls, out SHCNE eventId);
			if (hLock == IntPtr.Zero)
				return;

			Pidl pidl1 = null;
			Pidl pidl2 = null;
			try
			{
				if (pidls != IntPtr.Zero)
				{
					IntPtr p1 = Marshal.ReadIntPtr(pidls);
					IntPtr p2 = Marshal.ReadIntPtr(pidls, IntPtr.Size);
					if (p1 != IntPtr.Zero)
						pidl1 = new Pidl(Shell32Dll.ILClonePub(p1), Pidl.PidlType.Valid);
					if (p2 != IntPtr.Zero)
						pidl2 = new Pidl(Shell32Dll.ILClonePub(p2), Pidl.PidlType.Valid);
				}
			}
			finally
			{
				Shell32Dll.SHChangeNotification_Unlock(hLock);
			}

			Registration[] targets;
			lock (m_lock)
			{
				if (m_paused || m_disposed)
					return;
				targets = m_registrations.ToArray();
			}

			foreach (Registration registration in targets)
			{
				if ((registration.Filters & eventId) == 0)
					continue;
				if (!IsInScope(registration, pidl1) && !IsInScope(registration, pidl2))
					continue;

				// Each callback gets its own items.
				registration.Callback(eventId,
					pidl1 == null ? null : new ShellItemUnknown(pidl1.Clone()),
					pidl2 == null ? null : new ShellItemUnknown(pidl2.Clone()),
					null, received);
			}

			pidl1?.Dispose();
			pidl2?.Dispose();
		}

		private static bool IsInScope(Registration registration, Pidl item)
		{
			if (item == null)
				return false;

			if (registration.Directory == item)
				return true;

			switch (registration.Mode)
			{
				case RecursiveMode.ImmediateOnly:
					return Shell32Dll.ILIsParentPub(registration.Directory, item, true);
				case RecursiveMode.FullyRecursive:
					return Shell32Dll.ILIsParentPub(registration.Directory, item, false);
				default:
					return false;
			}
		}

		public void Dispose()
		{
			Registration[] registrations;
			lock (m_lock)
			{
				if (m_disposed)
					return;
				m_disposed = true;
				registrations = m_registrations.ToArray();
			}

			foreach (Registration registration in registrations)
				UnregisterShellNotifications(registration);

			if (m_subclassed)
				ComCtl32Dll.RemoveWindowSubclass(m_hwnd, m_subclassProc, SubclassId);
		}
	}
}
