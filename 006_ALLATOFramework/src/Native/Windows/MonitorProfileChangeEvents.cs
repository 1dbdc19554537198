using System;
using System.Threading;
using Microsoft.Win32;

namespace ALLATO.Framework.Native.Windows
{
	/// <summary>
	/// One per process: raises ProfilesUpdated each time the display colour profile associations in
	/// the registry change. The host's callback blocks until the given key changes.
	/// </summary>
	public sealed class MonitorProfileChangeEvents
	{
		private const string c_displayProfileAssociationsPath = @"Software\Microsoft\Windows NT\CurrentVersion\ICM\ProfileAssociations\Display";

		public static MonitorProfileChangeEvents Instance(Action<RegistryKey, string> argWaitForChangesInRegistry)
		{
			lock (s_lock)
			{
				return s_instance ?? (s_instance = new MonitorProfileChangeEvents(argWaitForChangesInRegistry));
			}
		}

		private MonitorProfileChangeEvents(Action<RegistryKey, string> argWaitForChangesInRegistry)
		{
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						argWaitForChangesInRegistry(Registry.CurrentUser, c_displayProfileAssociationsPath);
						ProfilesUpdated?.Invoke(this, EventArgs.Empty);
					}
				}
				catch (Exception ex)
				{
					Log.LogException(Log.TraceLevel.Warning, Log.TraceTag.ColorProfileTool, ex, "Monitor profile change detection stopped");
				}
			}) { IsBackground = true, Name = "MonitorProfileChangeEvents" }.Start();
		}

		public event EventHandler ProfilesUpdated;

		private static readonly object s_lock = new object();
		private static MonitorProfileChangeEvents s_instance;
	}
}
