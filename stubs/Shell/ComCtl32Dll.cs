// Stand-in for comctl32.dll's window subclassing and image lists, and for the window message
// queue behind them: a window here is any non-zero handle, and messages posted to it (by the
// change notifications stand-in) go, one at a time on the window's own thread, to the procedures
// that subclassed it. Image lists hold no icons.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace ALLATO.FileSystem.ShellWrappers.NativeMethods
{
	internal static partial class ComCtl32Dll
	{
		private sealed class Window
		{
			public readonly List<SUBCLASSPROC> Procedures = new List<SUBCLASSPROC>();
			public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
		}

		private static readonly ConcurrentDictionary<IntPtr, Window> s_windows = new ConcurrentDictionary<IntPtr, Window>();

		internal static partial IntPtr ImageList_GetIcon(IntPtr himl, int i, uint flags) => IntPtr.Zero;

		internal static partial bool SetWindowSubclass(IntPtr hWnd, SUBCLASSPROC pfnSubclass, UIntPtr uIdSubclass, UIntPtr dwRefData)
		{
			if (hWnd == IntPtr.Zero || pfnSubclass == null)
				return false;

			Window window = s_windows.GetOrAdd(hWnd, h =>
			{
				var created = new Window();
				var thread = new Thread(() =>
				{
					foreach (Action message in created.Queue.GetConsumingEnumerable())
						message();
				});
				thread.IsBackground = true;
				thread.Name = "[Shell stand-in : window messages]";
				thread.Start();
				return created;
			});

			lock (window.Procedures)
				window.Procedures.Add(pfnSubclass);
			return true;
		}

		internal static partial bool RemoveWindowSubclass(IntPtr hWnd, SUBCLASSPROC pfnSubclass, UIntPtr uIdSubclass)
		{
			if (!s_windows.TryGetValue(hWnd, out Window window))
				return false;

			lock (window.Procedures)
				return window.Procedures.Remove(pfnSubclass);
		}

		internal static partial IntPtr DefSubclassProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam) => IntPtr.Zero;

		/// <summary>
		/// Queues the message for the window; afterDelivery runs once every procedure had it.
		/// </summary>
		internal static bool PostMessage(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam, Action afterDelivery)
		{
			if (!s_windows.TryGetValue(hWnd, out Window window))
				return false;

			window.Queue.Add(() =>
			{
				SUBCLASSPROC[] procedures;
				lock (window.Procedures)
					procedures = window.Procedures.ToArray();
				try
				{
					foreach (SUBCLASSPROC procedure in procedures)
						procedure(hWnd, uMsg, wParam, lParam, UIntPtr.Zero, UIntPtr.Zero);
				}
				finally
				{
					afterDelivery?.Invoke();
				}
			});
			return true;
		}
	}
}
