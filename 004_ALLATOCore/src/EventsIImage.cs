/*
 * Exposes two static events for image filename changes and proxy invalidation, which only this
 * assembly can raise through the internal Fire methods.
 */
using System;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core
{
	static public class EventsIImage
	{
		public static event EventHandler ImageFilenameChanged;
		public static event EventHandler ProxyInvalidated;

		internal static void FireImageFilenameChanged(Object sender, EventArgs args)
		{
			ImageFilenameChanged.RaiseEvent(sender, args);
		}

		internal static void FireProxyInvalidated(IImage sender, EventArgs args)
		{
			ProxyInvalidated.RaiseEvent(sender, args);
		}
	}
}
