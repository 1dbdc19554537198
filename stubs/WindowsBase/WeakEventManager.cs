// Stand-in for WindowsBase's System.Windows.WeakEventManager as the file system's item usage
// manager (CoreFileSystemItemBase) uses it: Mono's WindowsBase leaves that class unimplemented.
// Being in the file's namespace, this class is the base it sees. One manager per type serves the
// whole process; listeners are held weakly, sources hold one handler to the manager.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ALLATO.FileSystem.Core
{
	internal abstract class WeakEventManager
	{
		private static readonly Dictionary<Type, WeakEventManager> s_managers = new Dictionary<Type, WeakEventManager>();
		private readonly ConditionalWeakTable<object, List<WeakReference<IWeakEventListener>>> m_listeners =
			new ConditionalWeakTable<object, List<WeakReference<IWeakEventListener>>>();

		protected static WeakEventManager GetCurrentManager(Type managerType)
		{
			lock (s_managers)
				return s_managers.TryGetValue(managerType, out WeakEventManager manager) ? manager : null;
		}

		protected static void SetCurrentManager(Type managerType, WeakEventManager manager)
		{
			lock (s_managers)
				s_managers[managerType] = manager;
		}

		protected void ProtectedAddListener(object source, IWeakEventListener listener)
		{
			List<WeakReference<IWeakEventListener>> listeners = m_listeners.GetOrCreateValue(source);
			bool first;
			lock (listeners)
			{
				listeners.RemoveAll(r => !r.TryGetTarget(out _));
				first = listeners.Count == 0;
				listeners.Add(new WeakReference<IWeakEventListener>(listener));
			}
			if (first)
				StartListening(source);
		}

		protected void ProtectedRemoveListener(object source, IWeakEventListener listener)
		{
			if (!m_listeners.TryGetValue(source, out List<WeakReference<IWeakEventListener>> listeners))
				return;

			bool last;
			lock (listeners)
			{
				int removed = listeners.RemoveAll(r => !r.TryGetTarget(out IWeakEventListener l) || ReferenceEquals(l, listener));
				last = removed > 0 && listeners.Count == 0;
			}
			if (last)
				StopListening(source);
		}

		protected void DeliverEvent(object sender, EventArgs args)
		{
			if (sender == null || !m_listeners.TryGetValue(sender, out List<WeakReference<IWeakEventListener>> listeners))
				return;

			var targets = new List<IWeakEventListener>();
			lock (listeners)
				foreach (WeakReference<IWeakEventListener> reference in listeners)
					if (reference.TryGetTarget(out IWeakEventListener listener))
						targets.Add(listener);

			foreach (IWeakEventListener listener in targets)
				listener.ReceiveWeakEvent(GetType(), sender, args);
		}

		protected abstract void StartListening(object source);

		protected abstract void StopListening(object source);
	}
}
