using System;
using System.Windows.Threading;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Messaging
{
	/// <summary>
	/// Posts model messages on the main (UI) thread, so that their subscribers may touch what that
	/// thread owns. The host program names the main thread's dispatcher at start; without one (a
	/// program with no UI thread) a message goes out on the thread that posts it.
	/// </summary>
	public static class MainThreadMessageDispatcher
	{
		public static Dispatcher MainDispatcher { get; set; }

		public static void PostOnMainThread<T>(IMessageBus argBus, T argMessage)
		{
			if (argBus == null)
			{
				return;
			}

			var dispatcher = MainDispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
			{
				argBus.Post(argMessage);
			}
			else
			{
				dispatcher.BeginInvoke(new Action(() => argBus.Post(argMessage)));
			}
		}
	}
}
