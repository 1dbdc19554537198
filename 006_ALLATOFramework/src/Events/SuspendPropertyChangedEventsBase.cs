/*
 * Collects property names while any SuspendEventsInScope scope is open. When the count of open
 * scopes drops to zero, each name is raised once, in first-change order. Nesting works by
 * counting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ALLATO.Framework.Events
{
	/// <summary>
	/// Raises PropertyChanged; inside SuspendEventsInScope the changes are collected and each
	/// changed property is raised once when the outermost scope ends.
	/// </summary>
	public abstract class SuspendPropertyChangedEventsBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string argPropertyName)
		{
			lock (m_pendingProperties)
			{
				if (m_suspendCount > 0)
				{
					if (!m_pendingProperties.Contains(argPropertyName))
					{
						m_pendingProperties.Add(argPropertyName);
					}

					return;
				}
			}

			// Raised outside the lock, so handlers that change properties again do not hold it.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
		}

		protected IDisposable SuspendEventsInScope()
		{
			lock (m_pendingProperties)
			{
				m_suspendCount++;
			}

			return new Scope(this);
		}

		private void Resume()
		{
			string[] pending;
			lock (m_pendingProperties)
			{
				// Only the outermost scope raises: with two nested scopes, the inner Dispose only
				// lowers the count from 2 to 1.
				if (--m_suspendCount > 0)
				{
					return;
				}

				// Copied and cleared under the lock and raised outside it, so handlers may open a
				// new scope.
				pending = m_pendingProperties.ToArray();
				m_pendingProperties.Clear();
			}

			foreach (var propertyName in pending)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private sealed class Scope : IDisposable
		{
			public Scope(SuspendPropertyChangedEventsBase argOwner) => m_owner = argOwner;

			public void Dispose()
			{
				m_owner?.Resume();
				// Clearing the owner makes a second Dispose do nothing, so each scope lowers the
				// count once.
				m_owner = null;
			}

			private SuspendPropertyChangedEventsBase m_owner;
		}

		private readonly List<string> m_pendingProperties = new List<string>();
		private int m_suspendCount;
	}
}
