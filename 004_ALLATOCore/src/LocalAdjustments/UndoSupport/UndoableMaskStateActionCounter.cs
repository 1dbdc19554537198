using System.Runtime.CompilerServices;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	internal class UndoableMaskStateActionCounter : IUndoableMaskStateActionCounter, System.ComponentModel.INotifyPropertyChanged
	{
		public int Count
		{
			get { lock (m_sync) { return m_count; } }
			// Raises Count changes inside the lock, so handlers run while it is held.
			private set { lock (m_sync) { m_count = value; OnPropertyChanged(); } }
		}

		public string CounterName { get; }

		public int MaximumStates { get; }

		[NotNull]
		private readonly object m_sync = new object();

		private int m_count;

		public UndoableMaskStateActionCounter(string argCounterName, int argMaximumStatesIncluded)
		{
			CounterName = argCounterName;
			MaximumStates = argMaximumStatesIncluded;
		}

		public void Increment()
		{
			lock (m_sync)
			{
				// Each increment notifies all subscribed actions that a newer state exists.
				Count++;
			}
		}

		#region INotifyPropertyChanged implementation
		/// <summary>
		/// An event that is raised when a property value has changed.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the property change event.
		/// </summary>
		/// <param name="argPropertyName">The property name to raise a change event for.</param>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(argPropertyName));
		}
		#endregion
	}
}
