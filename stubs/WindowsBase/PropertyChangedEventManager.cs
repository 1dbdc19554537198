// Stand-in for WindowsBase's System.ComponentModel.PropertyChangedEventManager, which Mono's
// WindowsBase leaves unimplemented (every call throws NotImplementedException). Being in the root
// namespace of the libraries, this class is the one their files see. A source gets one handler of
// its PropertyChanged; listeners are held weakly and hear the changes of the property they asked
// for (all changes when they asked for none); handlers are held as given.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ALLATO
{
	public static class PropertyChangedEventManager
	{
		private sealed class Source
		{
			public readonly List<(WeakReference<IWeakEventListener> Listener, string Property)> Listeners = new List<(WeakReference<IWeakEventListener>, string)>();
			public readonly List<(EventHandler<PropertyChangedEventArgs> Handler, string Property)> Handlers = new List<(EventHandler<PropertyChangedEventArgs>, string)>();

			public void OnPropertyChanged(object argSender, PropertyChangedEventArgs argArgs)
			{
				List<IWeakEventListener> listeners;
				List<EventHandler<PropertyChangedEventArgs>> handlers;
				lock (this)
				{
					Listeners.RemoveAll(l => !l.Listener.TryGetTarget(out _));
					listeners = Listeners.Where(l => Matches(l.Property, argArgs)).Select(l => l.Listener.TryGetTarget(out var t) ? t : null).Where(t => t != null).ToList();
					handlers = Handlers.Where(h => Matches(h.Property, argArgs)).Select(h => h.Handler).ToList();
				}

				foreach (var listener in listeners)
				{
					listener.ReceiveWeakEvent(typeof(PropertyChangedEventManager), argSender, argArgs);
				}
				foreach (var handler in handlers)
				{
					handler(argSender, argArgs);
				}
			}

			private static bool Matches(string argProperty, PropertyChangedEventArgs argArgs)
			{
				return string.IsNullOrEmpty(argProperty) || string.IsNullOrEmpty(argArgs?.PropertyName) || argProperty == argArgs.PropertyName;
			}
		}

		private static readonly ConditionalWeakTable<INotifyPropertyChanged, Source> s_sources = new ConditionalWeakTable<INotifyPropertyChanged, Source>();

		private static Source GetSource(INotifyPropertyChanged argSource)
		{
			lock (s_sources)
			{
				if (!s_sources.TryGetValue(argSource, out var source))
				{
					source = new Source();
					s_sources.Add(argSource, source);
					argSource.PropertyChanged += source.OnPropertyChanged;
				}
				return source;
			}
		}

		public static void AddListener(INotifyPropertyChanged source, IWeakEventListener listener, string propertyName)
		{
			if (source == null || listener == null)
			{
				throw new ArgumentNullException(source == null ? nameof(source) : nameof(listener));
			}

			var entry = GetSource(source);
			lock (entry)
			{
				entry.Listeners.Add((new WeakReference<IWeakEventListener>(listener), propertyName));
			}
		}

		public static void RemoveListener(INotifyPropertyChanged source, IWeakEventListener listener, string propertyName)
		{
			if (source == null || listener == null)
			{
				// A null source or listener is ignored here without an exception; WPF's
				// RemoveListener throws ArgumentNullException for a null listener.
				return;
			}

			var entry = GetSource(source);
			lock (entry)
			{
				var index = entry.Listeners.FindIndex(l => l.Property == propertyName && l.Listener.TryGetTarget(out var t) && ReferenceEquals(t, listener));
				if (index >= 0)
				{
					entry.Listeners.RemoveAt(index);
				}
			}
		}

		public static void AddHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler, string propertyName)
		{
			if (source == null || handler == null)
			{
				throw new ArgumentNullException(source == null ? nameof(source) : nameof(handler));
			}

			var entry = GetSource(source);
			lock (entry)
			{
				// The handler is kept as given, so its target stays reachable for as long as the
				// source is; WPF's AddHandler holds the handler's target weakly.
				entry.Handlers.Add((handler, propertyName));
			}
		}

		public static void RemoveHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler, string propertyName)
		{
			if (source == null || handler == null)
			{
				return;
			}

			var entry = GetSource(source);
			lock (entry)
			{
				var index = entry.Handlers.FindIndex(h => h.Property == propertyName && h.Handler == handler);
				if (index >= 0)
				{
					entry.Handlers.RemoveAt(index);
				}
			}
		}
	}
}
